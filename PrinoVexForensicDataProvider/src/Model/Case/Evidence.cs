/*
 * Defines the Evidence entity, which maps to the Evidence table, and the LoadSettings options it
 * carries. Each Evidence requires a Custodian, a LoadSettings and a DataLoadPluginID, and it may
 * point to a parent Evidence, so items can nest into a tree. LoadSettings groups four nested
 * option classes: general processing flags, the index language, decryption parameters and hash
 * choices. EvidenceConfiguration is the EF Core configuration type for Evidence.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using PrinoVex.Forensic.DataProvider.Model.Master;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using static PrinoVex.Forensic.DataProvider.Model.Case.LoadSettings.DecryptionSettings;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using LinqKit;
using log4net;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
	[Table("Evidence")]
	public class Evidence: BaseEntity
	{
		/// <summary>
		/// [Required] makes validation reject a null Custodian, and EF Core treats the relationship
		/// as required.
		/// </summary>
		[Required]
		public Custodian Custodian { get; set; }

        public long Size { get; set; }
        
        [Required]
        public LoadSettings LoadSettings { get; set; }
        /// <summary>
        /// Being a value type, this defaults to 0 when unset; the trailing note marks it as a
        /// foreign key, and its name matches the DataLoadPlugin type of Configuration.
        /// </summary>
        [Required]
        public long DataLoadPluginID { get; set; } //FK
        public string Path { get; set; }

        public DataLoadPlugin Configuration { get; set; }
        
        /// <summary>
        /// Points to the same type, so a null Parent marks a top-level item.
        /// </summary>
        public Evidence Parent { get; set; }


       public string GroupingBy { get; set; }
    }

     internal partial class EvidenceConfiguration : IEntityTypeConfiguration<Evidence>
    {

    }

    /// <summary>
    /// Has no key of its own, and each of its four sections stays null until it is assigned.
    /// </summary>
    public class LoadSettings
    {
        public GeneralSettings GeneralSetting { get; set; }
        public IndexSettings IndexSetting { get; set; }
        public DecryptionSettings DecryptionSetting { get; set; }
        public HashSettings HashSetting { get; set; }

        public class GeneralSettings
        {
            public bool ImageAnalysis { get; set; }
            public bool LogUnprocessedItems { get; set; }
            public bool ProcessCalendar { get; set; }
            public bool LogsAtCasePath { get; set; }
            public bool LinkAnalysisAndReporting { get; set; }
            public bool OnlyLooseFiles { get; set; }
            public bool UploadAttachmentsWhenScanning { get; set; }
            public bool OCR { get; set; }

        }

        public class IndexSettings
        {
            /// <summary>
            /// Makes Newtonsoft write the analyzer as its enum name rather than its number.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]

            public LanguageAnalyzer LanguageAnalyzer { get; set; }
        }

        public class DecryptionSettings
        {
            /// <summary>
            /// The numbers are set explicitly, so reordering the members leaves each member's
            /// number unchanged.
            /// </summary>
            public enum EncryptionType
            {
                OpenPGP = 0,
                SMIME = 1,
                SMIME_Encoded = 2
            }

            public class DecryptionParam
            {
                public EncryptionType EncryptionType { get; set; }
                public string KeyFilePath { get; set; }
                public string Password { get; set; }
            }

            public bool DetectDigitalSign { get; set; }
            public bool RemoveEncryption { get; set; }
            /// <summary>
            /// Holds one DecryptionParam per key file, and stays null unless it is set.
            /// </summary>
            public List<DecryptionParam> DecryptionParams { get; set; }
        }

        public class HashSettings
        {
            public bool MD5 { get; set; }
            public bool SHA1 { get; set; }
            public bool SHA256 { get; set; }
            /// <summary>
            /// Explicitly false, which is also the default for a bool.
            /// </summary>
            public bool CalculateHashOnSourceFile { get; set; } = false;
            public List<string> MailHashProperties { get; set; }
            public List<string> CalendarHashProperties { get; set; }
            public List<string> CallHashProperties { get; set; }
            public List<string> ChatHashProperties { get; set; }
            public List<string> SmsHashProperties { get; set; }
            public List<string> FileHashProperties { get; set; }


        }
    }
}
