/*
 * Declares the messages of the NSF service operations as data contracts, which protobuf-net
 * serializes using each DataMember Order as the protobuf field number. Requests carry paths, user
 * identifiers and credentials. Responses carry results, messages and ErrorInfo entries describing
 * failures, with ErrorCode coming from the shared common library. Attachment and DominoUser are
 * payload records rather than operation requests.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    /// <summary>
    /// The Order numbers below are protobuf field tags, so a new member needs an unused number, and
    /// renumbering an existing one breaks clients built against the old layout.
    /// </summary>
    [DataContract]
    public class NSFScannerRequest
    {
        /// <summary>
        /// UserEmailID for request
        /// </summary>
        [DataMember(Order = 1)]
        public string UserEmailID { get; set; }

        /// <summary>
        /// Selected folder path for request
        /// </summary>
        [DataMember(Order = 2)]
        public string FolderPath { get; set; }

        /// <summary>
        /// Unique request Identifier
        /// </summary>
        [DataMember(Order = 3)]
        public string RequestID { get; set; }

        /// <summary>
        /// Unique that will be used by caller. Server is not responsible to 
        /// make sure its unique
        /// </summary>
        [DataMember(Order = 4)]
        public long NSFFileID { get; set; }
    }

    [DataContract]
    public class NSFScannerResponse
    {
        /// <summary>
        /// A list lets one scan report several failures, whereas the mailbox response holds only a
        /// single ErrorInfo.
        /// </summary>
        [DataMember(Order = 1)]
        public List<ErrorInfo> ErrorInfoList { get; set; }

        /// <summary>
        /// Request ID
        /// </summary>
        [DataMember(Order = 2)]
        public string RequestID { get; set; }

        /// <summary>
        /// Request result
        /// </summary>
        [DataMember(Order = 3)]
        public bool Result { get; set; }
    }

    [DataContract]
    public class NSFValidationRequest
    {
        /// <summary>
        /// NSF full path name
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }
    }

    [DataContract]
    public class NSFValidationResponse
    {
        [DataMember(Order = 1)]
        public string Message { get; set; }
    }

    [DataContract]
    public class Attachment
    {
        [DataMember(Order = 1)]
        public bool IsAttachment { get; set; }

        [DataMember(Order = 2)]
        public byte[] FileData { get; set; }

        [DataMember(Order = 3)]
        public string Name { get; set; }

        /// <summary>
        /// IsEOF travels as its own flag beside FileData and Name, and this type enforces no
        /// relation between them.
        /// </summary>
        [DataMember(Order = 4)]
        public bool IsEOF { get; set; }
    }

    [DataContract]
    public class DominoUser
    {
        [DataMember(Order = 1)]
        public string UserEmailID { get; set; }

        [DataMember(Order = 2)]
        public string FilePath { get; set; }

        [DataMember(Order = 3)]
        public string CNValue { get; set; }
    }

    [DataContract]
    public class ErrorInfo
    {
        [DataMember(Order = 1)]
        public ErrorCode ErrorCode { get; set; }

        [DataMember(Order = 2)]
        public string ResourceID { get; set; }

        [DataMember(Order = 3)]
        public string WorkLoadType { get; set; }

        [DataMember(Order = 4)]
        public string FunctionName { get; set; }

        [DataMember(Order = 5)]
        public string ItemID { get; set; }

        [DataMember(Order = 6)]
        public string Message { get; set; }

        /// <summary>
        /// Message and ExceptionStack are independent strings, so either may be null or empty while
        /// the other is set.
        /// </summary>
        [DataMember(Order = 7)]
        public string ExceptionStack { get; set; }
    }

    [DataContract]
    public class NotesDominoMailBoxRequest
    {
        [DataMember(Order = 1)]
        public string DominoServerIP { get; set; }

        /// <summary>
        /// The password is carried as a plain string field of the message.
        /// </summary>
        [DataMember(Order = 2)]
        public string LotusNoteClientPassword { get; set; }

        [DataMember(Order = 3)]
        public string UserNSF { get; set; }
    }

    [DataContract]
    public class NotesDominoMailBoxResponse
    {
        /// <summary>
        /// NSFFileCollectionList and NSFUserDetails are separate lists, and nothing in this type
        /// keeps their lengths or order in step.
        /// </summary>
        [DataMember(Order = 1)]
        public List<string> NSFFileCollectionList { get; set; }

        [DataMember(Order = 2)]
        public ErrorInfo ErrorInfo { get; set; }

        [DataMember(Order = 3)]
        public List<DominoUser> NSFUserDetails { get; set; }
    }
}
