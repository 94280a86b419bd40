using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model.Resource
{
    /// <summary>
    /// The columns an item row (ProcessedItem) and a folder row (Folder) share in a workload
    /// database: where the item was read and written, its progress and its last error; the
    /// workload views select these columns by name.
    /// </summary>
    public abstract class ProcessedItemBase : BaseEntity
    {
        public WorkLoadType WorkLoadType { get; set; }
        public string SourceID { get; set; }
        public string SourceParentID { get; set; }
        public string DestinationID { get; set; }
        public string DestinationParentID { get; set; }
        public string SourceName { get; set; }
        public string DestinationName { get; set; }
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public DateTime ItemDateTime { get; set; }
        public long RunCount { get; set; }
        public long Size { get; set; }
        public decimal PercentCompleted { get; set; }
        public ExecutionStatus Status { get; set; }
        public DateTime CompletedOn { get; set; }
        public long WorkLoadJobID { get; set; }
        public long ResourceJobID { get; set; }
        public string ContextData { get; set; }
        public bool IsMakedForExecution { get; set; }
        public string Note { get; set; }
        public bool IsReadError { get; set; }

        [NotMapped]
        public Error Error { get; set; }

        /// <summary>
        /// The stored form of Error, as the other entities keep theirs: its JSON, "null" for none.
        /// </summary>
        [Column("ErrorJSON")]
        public string m_Error
        {
            get => JsonConvert.SerializeObject(Error);
            set
            {
                try
                {
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        var Json = JsonConvert.DeserializeObject<JObject>(value);
                        Error = new Error((ErrorCode)Enum.Parse(typeof(ErrorCode), (string)Json["ErrorCode"]))
                        {
                            ErrorExceptionJson = Json["ErrorException"].ToString(),
                            HTTPErrorCode = (int)Json["HTTPErrorCode"].ToObject(typeof(int)),
                            ErrorMessage = Json["ErrorMessage"].ToString(),
                        };
                    }
                }
                catch { }
            }
        }
    }

    internal class ProcessedItemConfiguration : IEntityTypeConfiguration<ProcessedItem>
    {
        public virtual void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<ProcessedItem> modelBuilder)
        {
            // Items are looked up by their source id; unlike folders, one id may stand more than
            // once (an item in two folders).
            modelBuilder.HasIndex(p => p.SourceID);
        }
    }
}
