/*
 * Holds one task of a data load job, persisted to the DataLoadTasks table with its status, timing
 * and run order within the job. The Error object is not a column itself: it round-trips through
 * the LastErrorJSON text column, serialized on read and rebuilt on write. The configuration class
 * stores the task type as its enum name and ties each task to its parent job.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("DataLoadTasks")]
    public class DataLoadTask : BaseEntity
    {
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DataTaskType DataTaskType { get; set; }
        public DateTime StartedOn { get; set; }
        public DateTime CompletedOn { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Status Status { get; set; }
        [Required()]
        public long DataLoadJobID { get; set; }
        public virtual DataLoadJob DataLoadJob { get; set; }
        [Required()]
        public int ExecutionSequence { get; set; }
        /// <summary>
        /// Persisted only through m_ErrorJSON below.
        /// </summary>
        [NotMapped]
        public PrinoVex.Forensic.Common.Error Error { get; set; }
        [Column("LastErrorJSON")]
        public string m_ErrorJSON
        {
            get
            {
                // A null Error serializes to the text "null", which the setter skips.
                return Newtonsoft.Json.JsonConvert.SerializeObject(Error);
            }
            set
            {
                try
                {
                    // Skipping "null" and empty input leaves any existing Error unchanged.
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        JObject JsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(value);
                        Type t = typeof(PrinoVex.Forensic.Common.Error);
                        // ErrorStatusCode is read as text and parsed as an ErrorCode, then passed
                        // to the Error constructor.
                        PrinoVex.Forensic.Common.ErrorCode ErrorStatusCode = (PrinoVex.Forensic.Common.ErrorCode)Enum.Parse(typeof(PrinoVex.Forensic.Common.ErrorCode), (string)JsonData["ErrorStatusCode"]);
                        var oErr = (PrinoVex.Forensic.Common.Error)Activator.CreateInstance(t, ErrorStatusCode);
                        // A missing key or a failed parse lands in the catch below, so Error keeps
                        // its earlier value.
                        oErr.ErrorExceptionJson = JsonData["ErrorException"].ToString();
                        oErr.ErrorMessage = JsonData["ErrorMessage"].ToString();
                        Error = oErr;
                    }
                }
                catch
                {
                }
            }
        }
    }

    internal class DataLoadTaskConfiguration : IEntityTypeConfiguration<DataLoadTask>
    {
        public void Configure(EntityTypeBuilder<DataLoadTask> builder)
        {
            // Saves the type's name, for example its ToString text, and parses that name back when
            // loading.
            builder.Property(x => x.DataTaskType).HasConversion(v => v.ToString(), v => (DataTaskType)Enum.Parse(typeof(DataTaskType), v));
            // Deleting a job also deletes all its tasks.
            builder.HasOne(x => x.DataLoadJob).WithMany(x => x.Tasks).HasForeignKey(x => x.DataLoadJobID).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
