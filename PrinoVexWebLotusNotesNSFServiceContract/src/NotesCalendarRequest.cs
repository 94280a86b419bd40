using System.Runtime.Serialization;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    /// <summary>
    /// Same fields and Orders as NotesEmailRequest, so both fetches are addressed the same way:
    /// user, mailbox file and unique document id.
    /// </summary>
    [DataContract]
    public class NotesCalendarRequest
    {
        [DataMember(Order = 1)]
        public string UserEmailID { get; set; } //Domino USER email id
        [DataMember(Order = 2)]
        public string NSFFile { get; set; }   //Domino NSF FIle
        [DataMember(Order = 3)]
        public string NoteDocumentID { get; set; }  // Domino Note unique Id (i.e UNID)
        [DataMember(Order = 4)]
        public string RequestID { get; set; }
    }
}
