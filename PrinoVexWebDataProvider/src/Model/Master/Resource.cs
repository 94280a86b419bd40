/*
 * Defines the EF Core entity mapped to the "Resource" table: a source/destination pair with email
 * IDs, internal IDs, passwords, activation data and execution state. Secret values live in the
 * generic columns Key1 to Key4 as text from the Helper methods AES_Encrypt and AES_Decrypt, always
 * keyed with SourceEmailID. The NotMapped wrapper properties encrypt on write and decrypt on read,
 * so SourceEmailID must be set before writing them, and each read uses whatever SourceEmailID
 * holds at that moment. Error is held as an object and stored as JSON through m_Error. Errors from
 * encryption, decryption and JSON parsing are caught and dropped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using static PrinoVex.Web.Common.Helper;

namespace PrinoVex.Web.DataProvider.Model.Master
{

    [Table("Resource")]
    public class Resource : BaseEntity
    {
        private string name;
        private string sourceEmailId;
        private string destinationEmailId;
        private string sourceInternalId;
        private string destinationInternalId;
        private string databaseAddress;
        private bool markedAsImportant;
        private bool markedForExecution;
        private long projectID;
        private ExecutionStatus overallStatus;

        private string m_ActivationId;
        private string activatedStatus;
        /// <summary>
        /// The ActivationState setter sets this back to false, so the next read decodes
        /// m_ActivatedStatus again.
        /// </summary>
        private bool m_IsActivatedValueSet = false;
        private bool m_IsActivated = false;

        private WorkLoadOptions workLoadOptions;
        private string m_SourcePassword;
        private string m_DestinationPassword;
        private WorkLoadSummaryDetails summary;
        private Error error;
        private ExecutionMetaData executionMetaData;
        private ResourceStatus resourceStatus;
        private ResourceValidationStatus resourceValidationStatus;
        private ResourceMetaData resourceMetaData;

        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Non-empty values are trimmed, so " x " is stored as "x", while null and "" are stored
        /// unchanged; the same rule applies to the other three ID setters.
        /// </summary>
        public string SourceEmailID { get => sourceEmailId; set => sourceEmailId = !string.IsNullOrEmpty(value) ? value.Trim() : value; }
        public string DestinationEmailID { get => destinationEmailId; set => destinationEmailId = !string.IsNullOrEmpty(value) ? value.Trim() : value; }

        public string SourceInternalID { get => sourceInternalId; set => sourceInternalId = !string.IsNullOrEmpty(value) ? value.Trim() : value; }
        public string DestinationInternalID { get => destinationInternalId; set => destinationInternalId = !string.IsNullOrEmpty(value) ? value.Trim() : value; }

        public string DatabaseAddress { get => databaseAddress; set => databaseAddress = value; }

        public bool MarkedAsImportant { get => markedAsImportant; set => markedAsImportant = value; }

        public bool MarkedForExecution { get => markedForExecution; set => markedForExecution = value; }
        /// <summary>
        /// Marks ProjectID as the foreign key of the relationship named Project.
        /// </summary>
        [ForeignKey("Project")]
        public long ProjectID { get => projectID; set => projectID = value; }

        /// <summary>
        /// Writes the enum to JSON as its member name instead of its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ExecutionStatus OverallStatus { get => overallStatus; set => overallStatus = value; }

        /// <summary>
        /// Holds the encrypted form of ActivationID; read and write ActivationID instead of setting
        /// this directly.
        /// </summary>
        [Column("Key1")]
        public string _ActivationKey { get => m_ActivationId; set => m_ActivationId = value; }

        [NotMapped]
        public string ActivationID
        {
            // Decrypts Key1 with the current SourceEmailID; an empty column or any exception in
            // AES_Decrypt yields "" rather than null.
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(_ActivationKey))
                    {
                        return AES_Decrypt(_ActivationKey, SourceEmailID);
                    }
                }
                catch { }
                return "";
            }
            set
            {
                // The column is cleared first, so a null or empty value, or a failed encryption,
                // leaves "" instead of the previous ciphertext.
                _ActivationKey = "";
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _ActivationKey = AES_Encrypt(value.ToString(), SourceEmailID);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Stores the encrypted activation marker read and written by ActivationState.
        /// </summary>
        [Column("Key2")]
        public string m_ActivatedStatus { get => activatedStatus; set => this.activatedStatus = value; }

        [NotMapped]
        public ActivationStatus ActivationState
        {
            get
            {
                try
                {
                    if (!m_IsActivatedValueSet)
                    {
                        if (!string.IsNullOrEmpty(m_ActivatedStatus))
                        {
                            // Activated only when the decrypted text equals SourceEmailID; with
                            // SourceEmailID "x", Activated stores Encrypt("x","x") and reads back
                            // as Activated, while ActivationFailed stores Encrypt("false","x"),
                            // decrypts to "false" and reads back as ActivationFailed.
                            m_IsActivated = string.Equals(SourceEmailID, AES_Decrypt(m_ActivatedStatus, SourceEmailID));
                            return m_IsActivated ? ActivationStatus.Activated : ActivationStatus.ActivationFailed;
                        }
                        else
                        {
                            // A row with no stored marker counts as never activated.
                            return ActivationStatus.None;
                        }
                    }
                    else
                    {
                        m_IsActivatedValueSet = true;
                    }
                }
                catch { }
                // Also reached when AES_Decrypt throws, so undecryptable data reads as None rather
                // than as ActivationFailed.
                return ActivationStatus.None;
            }
            set
            {
                // Cleared before the switch, so None, an undefined enum value or a failed
                // encryption all leave the column as "".
                m_ActivatedStatus = "";
                try
                {
                    switch (value)
                    {
                        case ActivationStatus.None:
                            {
                                m_ActivatedStatus = "";
                            }
                            break;
                        case ActivationStatus.Activated:
                            {
                                // Encrypts SourceEmailID with itself, which is the value the
                                // getter compares against on the next read.
                                m_ActivatedStatus = AES_Encrypt(SourceEmailID, SourceEmailID);
                            }
                            break;
                        case ActivationStatus.ActivationFailed:
                            {
                                m_ActivatedStatus = AES_Encrypt("false", SourceEmailID);
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch { }
                m_IsActivatedValueSet = false;
            }
        }

        public WorkLoadOptions WorkLoadOptions { get => workLoadOptions; set => workLoadOptions = value; }

        /// <summary>
        /// Stores the encrypted form of SourcePassword.
        /// </summary>
        [Column("Key3")]
        public string _SourcePassword { get => m_SourcePassword; set => m_SourcePassword = value; }

        [NotMapped]
        public string SourcePassword
        {
            // Works the same way as ActivationID: an empty column or a failed decryption gives "".
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(_SourcePassword))
                    {
                        return AES_Decrypt(_SourcePassword, SourceEmailID);
                    }
                }
                catch { }
                return "";
            }
            set
            {
                // Reset first so that clearing the password or failing to encrypt it stores "".
                _SourcePassword = "";
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _SourcePassword = AES_Encrypt(value.ToString(), SourceEmailID);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Stores the encrypted form of DestinationPassword.
        /// </summary>
        [Column("Key4")]
        public string _DestinationPassword { get => m_DestinationPassword; set => m_DestinationPassword = value; }

        [NotMapped]
        public string DestinationPassword
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(_DestinationPassword))
                    {
                        // The key here is SourceEmailID, not DestinationEmailID, so changing only
                        // the destination email keeps this value readable.
                        return AES_Decrypt(_DestinationPassword, SourceEmailID);
                    }
                }
                catch { }
                return "";
            }
            set
            {
                _DestinationPassword = "";
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _DestinationPassword = AES_Encrypt(value.ToString(), SourceEmailID);
                    }
                }
                catch { }
            }
        }


        public WorkLoadSummaryDetails Summary { get => summary; set => summary = value; }

        [NotMapped]
        public Error Error { get => error; set => error = value; }

        /// <summary>
        /// EF persists Error through this string; a null Error serializes to "null", which the
        /// setter skips.
        /// </summary>
        [Column("ErrorJSON")]
        public string m_Error {
            get => JsonConvert.SerializeObject(Error);
            set
            {
                try
                {
                    // "null", "" and null leave the current Error unchanged instead of clearing
                    // it.
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        var serializer = JsonConvert.DeserializeObject<JObject>(value);
                        // ErrorCode must be an enum member name. A missing field or an unknown
                        // name throws inside the try, so Error stays as it was.
                        var errorObj = new Error((ErrorCode)Enum.Parse(typeof(ErrorCode), (string)serializer["ErrorCode"]))
                        {
                            // ErrorException is kept as raw JSON text, not turned back into an
                            // exception object.
                            ErrorExceptionJson = serializer["ErrorException"].ToString(),
                            HTTPErrorCode = (int)serializer["HTTPErrorCode"].ToObject(typeof(int)),
                            ErrorMessage = serializer["ErrorMessage"].ToString(),
                        };
                        this.Error = errorObj;
                    }
                }
                catch { }
        }
    }



    /// <summary>
    /// Progress details from an execution; see ExecutionMetaData below.
    /// </summary>
    public ExecutionMetaData ExecutionMetaData { get => executionMetaData; set => executionMetaData = value; }

    public ResourceStatus ResourceStatus { get => resourceStatus; set => resourceStatus = value; }

    /// <summary>
    /// Stored in JSON under the enum member name.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ResourceValidationStatus ResourceValidationStatus { get => resourceValidationStatus; set => resourceValidationStatus = value; }

        public ResourceMetaData ResourceMetaData { get => resourceMetaData; set => resourceMetaData = value; }

        /// <summary>
        /// The ID fields start as string.Empty so the trimming setters and the encryption key never
        /// begin as null, and a new resource starts with status Pending.
        /// </summary>
        public Resource()
        {
            // Assigns the fields directly, skipping the trimming setters, since the values are
            // empty.
            sourceEmailId = string.Empty;
            destinationEmailId = string.Empty;
            sourceInternalId = string.Empty;
            destinationInternalId = string.Empty;
            OverallStatus = ExecutionStatus.Pending;
        }
    }

    /// <summary>
    /// Holds plain values with no logic: a file count, a folder path, and status text set by
    /// whatever runs the resource.
    /// </summary>
    public class ExecutionMetaData
    {
        private int fileCount;
        private string folderPath;
        private string status;
        private string statusText;

        public int FileCount { get => fileCount; set => fileCount = value; }
        public string FolderPath { get => folderPath; set => folderPath = value; }
        public string Status { get => status; set => status = value; }
        public string StatusText { get => statusText; set => statusText = value; }
    }

    /// <summary>
    /// Holds two free-form strings describing the source and destination side of a Resource.
    /// </summary>
    public class ResourceMetaData
    {
        private string source;
        private string destination;

        public string Source { get => source; set => source = value; }
        public string Destination { get => destination; set => destination = value; }
    }

    partial class ResourceConfiguration<TResource> : IEntityTypeConfiguration<TResource> where TResource : Resource
    {
    }
}
