/*
 * Data contract carrying four strings that identify a user, an NSF file, a note document and a
 * request.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    [DataContractAttribute]
    public class NotesContactRequest
    {
        /// <summary>
        /// Order values set the serialized element sequence, so renumbering them changes the
        /// message layout.
        /// </summary>
        [DataMember(Order = 1)]
        public string UserEmailID { get; set; }
        [DataMember(Order = 2)]
        public string NSFFile { get; set; }
        [DataMember(Order = 3)]
        public string NoteDocumentID { get; set; }
        [DataMember(Order = 4)]
        public string RequestID { get; set; }
    }
}
