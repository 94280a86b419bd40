/*
 * Defines two serializable request contracts. RequestBase carries only a user email ID, while
 * InitializeNoteSessionRequest carries the email, password, Domino server address, mailbox path
 * and two flags.
 */
using System.Runtime.Serialization;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    [DataContract]
    public class RequestBase
    {
        [DataMember(Order = 1)]
        public string UserEmailID { get; set; }
    }

    /// <summary>
    /// This class declares its own UserEmailID instead of deriving from RequestBase, so the two
    /// types share no base contract.
    /// </summary>
    [DataContract]
    public class InitializeNoteSessionRequest
    {
        [DataMember(Order = 1)]
        public string UserEmailID { get; set; }
        [DataMember(Order = 2)]
        public string Password { get; set; }

        [DataMember(Order = 3)]
        public string DominoServerIPAddress { get; set; }

        [DataMember(Order = 4)]
        public bool IsDominoConnected { get; set; }

        [DataMember(Order = 5)]
        public string MailBoxPath { get; set; }

        [DataMember(Order = 6)]
        public bool IsAdmin { get; set; }
    }
}
