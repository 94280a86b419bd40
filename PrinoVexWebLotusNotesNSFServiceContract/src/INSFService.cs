/*
 * Defines the code-first gRPC contract of the NSF service, where protobuf-net.Grpc exposes each
 * [OperationContract] method as a remote call taking and returning the data-contract messages.
 * Every operation accepts an optional CallContext for per-call metadata and cancellation. The
 * session, mail, calendar, contact, scan, validation and Domino mailbox calls each return a Task
 * of a response message.
 */
using ProtoBuf.Grpc;
using System.ServiceModel;
using System.Threading.Tasks;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
    [ServiceContract]
    public interface INSFService
    {
        /// <summary>
        /// Takes no request message, so only the call context travels with it.
        /// </summary>
        [OperationContract]
        Task<NotesSessionResponse> CloseSession(CallContext context = default);

        [OperationContract]
        Task<NotesSessionResponse> InitializeNoteSession(InitializeNoteSessionRequest request, CallContext context = default);

        [OperationContract]
        Task<NotesEmailResponse> ReadEmail(NotesEmailRequest request, CallContext context = default);

        [OperationContract]
        Task<NotesCalendarResponse> ReadCalendar(NotesCalendarRequest request, CallContext context = default);

        [OperationContract]
        Task<NotesContactResponse> ReadContact(NotesContactRequest request, CallContext context = default);

        [OperationContract]
        Task<NSFScannerResponse> ScanAsync(NSFScannerRequest request, CallContext context = default);

        [OperationContract]
        Task<NSFValidationResponse> ValidateAsync(NSFValidationRequest request, CallContext context = default);

        [OperationContract]
        Task<NotesDominoMailBoxResponse> GetDominoMailBoxes(NotesDominoMailBoxRequest request, CallContext context = default);

        /// <summary>
        /// Uses the same request and response types as GetDominoMailBoxes, so a single mailbox
        /// still comes back inside the list-shaped response.
        /// </summary>
        [OperationContract]
        Task<NotesDominoMailBoxResponse> GetSingleDominoMailBox(NotesDominoMailBoxRequest request, CallContext context = default);

        [OperationContract]
        void Exit(CallContext context = default);
    }
}
