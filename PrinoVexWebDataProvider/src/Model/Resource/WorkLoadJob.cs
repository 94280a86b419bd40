using System;
using PrinoVex.Web.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Resource
{
    /// <summary>
    /// Contains Information of Respective Loading data of a specified WokLoad for a specific User.
    /// EG : Email, Calendar, Contacts
    /// </summary>
    [Table("WorkLoadJob")]
    public class WorkLoadJob : BaseEntity
    {
        /// <summary>
        /// Get, Set WorkLoadType
        /// </summary>
        public WorkLoadType WorkLoadType { get; set; }

        /// <summary>
        /// Get, Set Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get, Set ProcessedCount
        /// </summary>
        public Int64 ProcessedCount { get; set; }

        /// <summary>
        /// Get, Set ParentID
        /// </summary>
        public Int64 ParentID { get; set; }
        /// <summary>
        /// Get, Set From
        /// </summary>
        public DateTime From { get; set; }
        /// <summary>
        /// Get, Set To
        /// </summary>
        public DateTime To { get; set; }
        /// <summary>
        /// Get, Set ProcessStartedOn
        /// </summary>
        public DateTime ProcessStartedOn { get; set; }
        /// <summary>
        /// Get, Set ProcessCompletedOn
        /// </summary>
        public DateTime ProcessCompletedOn { get; set; }
        /// <summary>
        /// Get, Set ProcessLastOn
        /// </summary>
        public DateTime ProcessLastOn { get; set; }
        /// <summary>
        /// Get, Set Status
        /// </summary>
        public ExecutionStatus Status { get; set; }
        /// <summary>
        /// Get, Set TotalItemsProcessedSize
        /// </summary>
        public Int64 TotalItemsProcessedSize { get; set; }
        /// <summary>
        /// Get, Set RunCount
        /// </summary>
        public Int64 RunCount { get; set; }
        /// <summary>
        /// Get, Set BatchsCreatedCount
        /// </summary>
        public Int64 BatchsCreatedCount { get; set; }
        /// <summary>
        /// Get, Set BatchsCompletedCount
        /// </summary>
        public Int64 BatchsCompletedCount { get; set; }
        /// <summary>
        /// Get, Set BatchsCreationCompleted
        /// </summary>
        [NotMapped]
        public bool BatchsCreationCompleted { get; set; }
        /// <summary>
        /// Get, Set ResourceJobID
        /// </summary>
        public Int64 ResourceJobID { get; set; }
        /// <summary>
        /// Get, Set ExcludeFromJob
        /// </summary>
        public Boolean ExcludeFromJob { get; set; }

        /// <summary>
        /// Get, Set If any error during the conversion process this property contains that error
        /// </summary>
        [NotMapped]
        public Error Error { get; set; }

        /// <summary>
        /// Property to store the  Error data in database 
        /// </summary>
        [Column("LastErrorJSON")]
        public string m_ErrorJSON
        {
            // Serializing a null Error yields the text "null", which the setter below treats the
            // same as an empty column.
            get
            {
                return JsonConvert.SerializeObject(Error);
            }
            set
            {
                // Any malformed or partial JSON, a missing key or an unknown ErrorCode name
                // is swallowed here, leaving Error unchanged rather than failing the entity load.
                try
                {
                    // Both the literal "null" written by the getter and an empty column mean no
                    // error, so Error is left as it was.
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        JObject ErrorModelData = JsonConvert.DeserializeObject<JObject>(value);
                        Type ErrorModelType = typeof(Error);
                        // ErrorCode must be stored as the enum member name; Enum.Parse
                        // throws on a number outside the names or an unknown name, which the catch
                        // then ignores.
                        Error er = (Error) Activator.CreateInstance(ErrorModelType, new object[] { (ErrorCode)Enum.Parse(typeof(ErrorCode), (string)ErrorModelData["ErrorCode"]) });
                        er.ErrorExceptionJson = ErrorModelData["ErrorException"].ToString();
                        // HTTPErrorCode must convert to int; a null or non-numeric token throws
                        // and the whole error is dropped.
                        er.HTTPErrorCode = (int)ErrorModelData["HTTPErrorCode"].ToObject(typeof(int));
                        er.ErrorMessage = ErrorModelData["ErrorMessage"].ToString();
                        // Error is assigned only after every field is read, so a failure partway
                        // through never leaves a half-filled Error.
                        Error = er;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
