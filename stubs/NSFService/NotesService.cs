// Stand-in for the NSF service: the INSFService operations over the databases of NotesStore. No
// Notes ID or server can be had, so a session opens when the Notes data folder
// (<PRINOVEX_STANDIN_ROOT>/nsf) exists, whatever the password; reads need an open session.
// Failures answer Result false (IsSucess false) with an ErrorInfo, as the contract describes.
using Microsoft.Extensions.Hosting;
using PrinoVex.Web.Common;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using ProtoBuf.Grpc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NSFService
{
    public partial class NotesService : INSFService
    {
        private readonly IHostApplicationLifetime Lifetime;
        private volatile InitializeNoteSessionRequest Session;

        public NotesService(IHostApplicationLifetime Lifetime)
        {
            this.Lifetime = Lifetime;
        }

        #region Session

        public Task<NotesSessionResponse> InitializeNoteSession(InitializeNoteSessionRequest Request, CallContext Context = default)
        {
            if (!Directory.Exists(NotesStore.Root))
            {
                return Task.FromResult(new NotesSessionResponse
                {
                    IsSucess = false,
                    ErrorInfo = Error(ErrorCode.NSFService_NoteSessionNotInitialized, nameof(InitializeNoteSession), null, "No Notes data folder " + NotesStore.Root)
                });
            }
            Session = Request;
            return Task.FromResult(new NotesSessionResponse { IsSucess = true });
        }

        public Task<NotesSessionResponse> CloseSession(CallContext Context = default)
        {
            Session = null;
            return Task.FromResult(new NotesSessionResponse { IsSucess = true });
        }

        public void Exit(CallContext Context = default)
        {
            Lifetime.StopApplication();
        }

        #endregion

        #region Documents

        public Task<NotesEmailResponse> ReadEmail(NotesEmailRequest Request, CallContext Context = default)
        {
            var Response = new NotesEmailResponse();
            Response.ErrorInfo = Read(nameof(ReadEmail), Request.UserEmailID, Request.NSFFile, Request.NoteDocumentID,
                File => Response = NotesStore.ReadEmail(File));
            Response.RequestID = Request.RequestID;
            Response.NoteDocumentID = Request.NoteDocumentID;
            Response.Result = Response.ErrorInfo == null;
            return Task.FromResult(Response);
        }

        public Task<NotesCalendarResponse> ReadCalendar(NotesCalendarRequest Request, CallContext Context = default)
        {
            var Response = new NotesCalendarResponse();
            Response.ErrorInfo = Read(nameof(ReadCalendar), Request.UserEmailID, Request.NSFFile, Request.NoteDocumentID,
                File => Response = NotesStore.ReadCalendar(File));
            Response.RequestID = Request.RequestID;
            Response.NoteDocumentID = Request.NoteDocumentID;
            Response.Result = Response.ErrorInfo == null;
            return Task.FromResult(Response);
        }

        public Task<NotesContactResponse> ReadContact(NotesContactRequest Request, CallContext Context = default)
        {
            var Response = new NotesContactResponse();
            Response.ErrorInfo = Read(nameof(ReadContact), Request.UserEmailID, Request.NSFFile, Request.NoteDocumentID,
                File => Response = NotesStore.ReadContact(File));
            Response.RequestID = Request.RequestID;
            Response.NoteDocumentID = Request.NoteDocumentID;
            Response.Result = Response.ErrorInfo == null;
            return Task.FromResult(Response);
        }

        /// <summary>Finds the document and hands its file to the reader; the error, if any.</summary>
        private ErrorInfo Read(string FunctionName, string User, string NSFFile, string NoteDocumentID, Action<string> Reader)
        {
            if (Session == null)
            {
                return Error(ErrorCode.NSFService_NoteSessionNotInitialized, FunctionName, NoteDocumentID, "No Notes session");
            }
            try
            {
                Reader(NotesStore.DocumentPath(NotesStore.DatabaseDirectory(User, NSFFile), NoteDocumentID));
                return null;
            }
            catch (FileNotFoundException ex)
            {
                return Error(ErrorCode.FILE_NOT_FOUND, FunctionName, NoteDocumentID, ex.Message);
            }
            catch (Exception ex)
            {
                return Error(ErrorCode.LotusNotesServiceError, FunctionName, NoteDocumentID, ex.Message, ex.StackTrace);
            }
        }

        #endregion

        #region Mailboxes

        public Task<NotesDominoMailBoxResponse> GetDominoMailBoxes(NotesDominoMailBoxRequest Request, CallContext Context = default)
        {
            var Users = NotesStore.Users();
            return Task.FromResult(new NotesDominoMailBoxResponse
            {
                NSFUserDetails = Users,
                NSFFileCollectionList = Users.Select(u => u.FilePath).ToList()
            });
        }

        /// <summary>The mailbox whose file, or whose user, UserNSF names.</summary>
        public Task<NotesDominoMailBoxResponse> GetSingleDominoMailBox(NotesDominoMailBoxRequest Request, CallContext Context = default)
        {
            var User = NotesStore.Users().FirstOrDefault(u => u.FilePath == Request.UserNSF || string.Equals(u.UserEmailID, Request.UserNSF, StringComparison.OrdinalIgnoreCase));
            if (User == null)
            {
                return Task.FromResult(new NotesDominoMailBoxResponse
                {
                    ErrorInfo = Error(ErrorCode.MailAddressNotFound, nameof(GetSingleDominoMailBox), Request.UserNSF, "No Notes mailbox " + Request.UserNSF)
                });
            }
            return Task.FromResult(new NotesDominoMailBoxResponse
            {
                NSFUserDetails = new List<DominoUser> { User },
                NSFFileCollectionList = new List<string> { User.FilePath }
            });
        }

        /// <summary>No message when the NSF file (a path ending in "&lt;user&gt;/&lt;db&gt;.nsf") has a database.</summary>
        public Task<NSFValidationResponse> ValidateAsync(NSFValidationRequest Request, CallContext Context = default)
        {
            var Response = new NSFValidationResponse();
            try
            {
                var Name = (Request.Name ?? "").Replace('\\', '/');
                var User = Path.GetFileName(Path.GetDirectoryName(Name));
                NotesStore.DatabaseDirectory(User, Name);
            }
            catch (Exception ex)
            {
                Response.Message = ex.Message;
            }
            return Task.FromResult(Response);
        }

        #endregion

        #region Scan

        /// <summary>
        /// Lists the NSF file's folders and documents into the user's workload database, which the
        /// Lotus Notes providers page through (NotesService.Scan.cs).
        /// </summary>
        public Task<NSFScannerResponse> ScanAsync(NSFScannerRequest Request, CallContext Context = default)
        {
            var Response = new NSFScannerResponse { RequestID = Request.RequestID, ErrorInfoList = new List<ErrorInfo>() };
            if (Session == null)
            {
                Response.ErrorInfoList.Add(Error(ErrorCode.NSFService_NoteSessionNotInitialized, nameof(ScanAsync), null, "No Notes session"));
                return Task.FromResult(Response);
            }
            Scan(Request, Response);
            return Task.FromResult(Response);
        }

        /// <summary>Sets Result when the scan is done; written in NotesService.Scan.cs.</summary>
        partial void Scan(NSFScannerRequest Request, NSFScannerResponse Response);

        #endregion

        private static ErrorInfo Error(ErrorCode Code, string FunctionName, string ItemID, string Message, string ExceptionStack = null)
        {
            return new ErrorInfo
            {
                ErrorCode = Code,
                FunctionName = FunctionName,
                ItemID = ItemID,
                Message = Message,
                ExceptionStack = ExceptionStack
            };
        }
    }
}
