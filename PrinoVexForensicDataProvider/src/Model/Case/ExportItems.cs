/*
 * Defines the persisted record for one exported item: its status, type, paths, subject, export
 * outcome and MD5/SHA1 hashes. EF maps it to the ExportItems table. The Error object is not a
 * column. It is stored through m_ErrorJSON, which turns Error into JSON when EF reads it and
 * rebuilds an Error when EF loads the LastErrorJSON column. Status and Type are written to JSON as
 * enum names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("ExportItems")]
    public class ExportItems : BaseEntity
    {
        /// <summary>
        /// The database assigns this identity key on insert, so new rows leave it at zero.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        [JsonProperty]
        public long ID { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Status Status { get; set; }
        public bool FileNameChanged { get; set; }
        public string OriginalFilePath { get; set; }
        public string ReaderID { get; set; }
        public string EmlPath { get; set; }
        public string Subject { get; set; }
        public string FolderPath { get; set; }
        public string ErrorMsg { get; set; }
        public string SavedFilePath { get; set; }
        public string Export_Status { get; set; }
        public string ExportedEntryID { get; set; }
        public string ExcludeType { get; set; }
        public string MD5 { get; set; }
        public string SHA1 { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ItemType Type { get; set; }

        /// <summary>
        /// Excluded from the schema, so it is saved only through m_ErrorJSON.
        /// </summary>
        [NotMapped]
        public PrinoVex.Forensic.Common.Error Error { get; set; }
        [Column("LastErrorJSON")]
        public string m_ErrorJSON { 
            get
            {
                // A null Error serializes to the text "null", which the setter treats as "no
                // error".
                return JsonConvert.SerializeObject(Error);
            }
            set
            {
                try
                {
                    // Empty or "null" input leaves Error as it was rather than clearing it.
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        JObject ErrObj = JsonConvert.DeserializeObject<JObject>(value);
                        Type tError = typeof(PrinoVex.Forensic.Common.Error);
                        // ErrorStatusCode must hold an ErrorCode name. Any parse or missing-key
                        // failure here is swallowed by the catch, so Error keeps its earlier
                        // value.
                        PrinoVex.Forensic.Common.ErrorCode code = (PrinoVex.Forensic.Common.ErrorCode)Enum.Parse(typeof(PrinoVex.Forensic.Common.ErrorCode), (string)ErrObj["ErrorStatusCode"]);
                        // This goes through the Error constructor that takes an ErrorCode.
                        PrinoVex.Forensic.Common.Error error = (PrinoVex.Forensic.Common.Error)Activator.CreateInstance(tError, code);
                        error.ErrorExceptionJson = ErrObj["ErrorException"].ToString();
                        error.ErrorMessage = ErrObj["ErrorMessage"].ToString();
                        Error = error;
                    }
                }
                catch { }
            }
        }
    }
}
