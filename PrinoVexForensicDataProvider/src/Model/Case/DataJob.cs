/*
 * Defines the persisted state shared by data jobs, plus one concrete job type for loading
 * evidence. DataJob keeps timestamps, status, progress and an Error. The Error is not mapped to a
 * column itself; it travels through m_ErrorJSON, whose getter serializes it and whose setter
 * rebuilds it when a stored row is read back. DataLoadJob adds the evidence it works on, a
 * processed count and its list of tasks, and is mapped to its own table.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public abstract class DataJob : BaseEntity, IDataJob
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime m_LastModifiedOn;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime m_StartedOn;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime m_CompletedOn;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Status m_ExecutionStatus;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal m_PercentCompleted;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Error m_Error;

        public DateTime LastModifiedOn
        {
            get
            {
                return m_LastModifiedOn;
            }
            set
            {
                m_LastModifiedOn = value;
            }
        }

        public DateTime StartedOn
        {
            get
            {
                return m_StartedOn;
            }
            set
            {
                m_StartedOn = value;
            }
        }

        public DateTime CompletedOn
        {
            get
            {
                return m_CompletedOn;
            }
            set
            {
                m_CompletedOn = value;
            }
        }

        /// <summary>
        /// Written as the enum member name rather than its number in Newtonsoft JSON output.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Status ExecutionStatus
        {
            get
            {
                return m_ExecutionStatus;
            }
            set
            {
                m_ExecutionStatus = value;
            }
        }
        /// <summary>
        /// Precision 3 with scale 2 allows values from -9.99 to 9.99, so a fraction such as 0.45
        /// fits while 45 does not fit the column.
        /// </summary>
        [Column(TypeName = "decimal(3, 2)")]
        public decimal PercentCompleted
        {
            get
            {
                return m_PercentCompleted;
            }
            set
            {
                m_PercentCompleted = value;
            }
        }
        /// <summary>
        /// Kept out of the database mapping; its persisted form is the LastErrorJSON column exposed
        /// by m_ErrorJSON below.
        /// </summary>
        [NotMapped]
        public Error Error
        {
            get
            {
                return m_Error;
            }
            set
            {
                m_Error = value;
            }
        }

        /// <summary>
        /// Public despite its field-style name so it can be mapped to LastErrorJSON; a null Error
        /// is written as the text "null".
        /// </summary>
        [Column("LastErrorJSON")]
        public string m_ErrorJSON
        {
            get
            {
                return JsonConvert.SerializeObject(Error);
            }
            set
            {
                try
                {
                    // Both "null" and an empty value leave Error as it was rather than clearing
                    // it.
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        JObject jobject = JsonConvert.DeserializeObject<JObject>(value);
                        Type type = typeof(Error);
                        // Enum.Parse accepts the stored member name or a numeric string and throws
                        // on an unknown value, which lands in the empty catch below.
                        ErrorCode pStatus = (ErrorCode)(Enum.
                            Parse(typeof(ErrorCode), (string)jobject["ErrorStatusCode"]));
                        // Builds the Error through Activator with the parsed code as its only
                        // constructor argument, so Error needs a public constructor taking an
                        // ErrorCode.
                        Error error = (Error)Activator.CreateInstance(type, pStatus);
                        // A missing ErrorException or ErrorMessage key makes ToString throw on
                        // null; the catch then discards the whole value, and Error keeps its
                        // previous content.
                        error.ErrorExceptionJson = jobject["ErrorException"].ToString();
                        error.ErrorMessage = jobject["ErrorMessage"].ToString();
                        Error = error;
                    }
                }
                catch
                {
                }
            }
        }
    }
    
    [Table("DataLoadJob")]
    public class DataLoadJob : DataJob
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Evidence m_Evidence;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long m_ProcessedCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.Generic.List<DataLoadTask> m_Tasks;


        /// <summary>
        /// NEVER REMOVE THIS LINE
        /// </summary>
        public DataLoadJob()
        {
            // Starts with an empty list so Tasks is not null on a fresh job, though the setter can
            // still replace it with null.
            m_Tasks = new System.Collections.Generic.List<DataLoadTask>();
        }

        /// <summary>
        /// Marks Evidence as required for data annotation validation.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public Evidence Evidence
        {
            get
            {
                return m_Evidence;
            }
            set
            {
                m_Evidence = value;
            }
        }

        public long ProcessedCount
        {
            get
            {
                return m_ProcessedCount;
            }
            set
            {
                m_ProcessedCount = value;
            }
        }

        public virtual System.Collections.Generic.List<DataLoadTask> Tasks
        {
            get
            {
                return m_Tasks;
            }
            set
            {
                m_Tasks = value;
            }
        }
    }
}
