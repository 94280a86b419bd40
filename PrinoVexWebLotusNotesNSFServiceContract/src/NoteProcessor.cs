/*
 * Defines a request that names a Domino user, an NSF file and a document UNID, and a response
 * holding a document's raw text, dates, addresses, subject, body, attachments, size and error
 * details. Both types carry RequestID and NoteDocumentID fields. Each member's Order fixes its
 * position in the serialized message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    [DataContract]
    public class NotesEmailRequest
    {
        /// <summary>
        /// The Order values run from 1 to 4 with no gaps. Changing one moves that element in the
        /// serialized output, which a receiver expecting the old layout may then fail to read.
        /// </summary>
        [DataMember(Order = 1)]
        public string UserEmailID { get; set; } //Domino USER email id
        [DataMember(Order = 2)]
        public string NSFFile { get; set; }   //Domino NSF FIle
        [DataMember(Order = 3)]
        public string NoteDocumentID { get; set; }  // Domino Note unique Id (i.e UNID)
        [DataMember(Order = 4)]
        public string RequestID { get; set; }
    }
    [DataContract]
    public class NotesEmailResponse
    {
        [DataMember(Order = 1)]
        public string Raw { get; set; }

        [DataMember(Order = 2)]
        public ErrorInfo ErrorInfo { get; set; }

        [DataMember(Order = 3)]
        public string RequestID { get; set; }

        [DataMember(Order = 4)]
        public string NoteDocumentID { get; set; }

        [DataMember(Order = 5)]
        public bool Result { get; set; }

        [DataMember(Order = 6)]
        public bool ProcessAttachmentExplicity { get; set; }

        [DataMember(Order = 7)]
        public bool Unread { get; set; }

        /// <summary>
        /// This list stays null until it is assigned. A null list and an empty list serialize
        /// differently.
        /// </summary>
        [DataMember(Order = 8)]
        public List<Attachment> AttachmentList { get; set; }

        /// <summary>
        /// DateTime is a value type, so this date and the three after it serialize as
        /// DateTime.MinValue when never set, instead of being left out.
        /// </summary>
        [DataMember(Order = 9)]
        public DateTime DeliveredDate { get; set; }

        [DataMember(Order = 10)]
        public DateTime PostedDate { get; set; }

        [DataMember(Order = 11)]
        public DateTime Created { get; set; }

        [DataMember(Order = 12)]
        public DateTime LastModified { get; set; }

        [DataMember(Order = 13)]
        public string From { get; set; }

        [DataMember(Order = 14)]
        public string Principal { get; set; }

        /// <summary>
        /// The three recipient arrays stay null until they are assigned. A null array and an empty
        /// array serialize differently.
        /// </summary>
        [DataMember(Order = 15)]
        public string[] BlindCopyTo { get; set; }

        [DataMember(Order = 16)]
        public string[] CopyTo { get; set; }

        [DataMember(Order = 17)]
        public string[] SendTo { get; set; }

        [DataMember(Order = 18)]
        public string Importance { get; set; }

        [DataMember(Order = 19)]
        public string Subject { get; set; }

        [DataMember(Order = 20)]
        public string Body { get; set; }

        [DataMember(Order = 21)]
        public long SizeEstimate { get; set; }
    }
}
