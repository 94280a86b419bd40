/*
 * Serializes an IsSucess flag and an ErrorInfo value, in that order, as one data contract.
 */
using System.Runtime.Serialization;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    [DataContract]
    public class NotesSessionResponse
    {
        [DataMember(Order = 1)]
        public bool IsSucess { get; set; }

        [DataMember(Order = 2)]
        public ErrorInfo ErrorInfo { get; set; }
    }
}
