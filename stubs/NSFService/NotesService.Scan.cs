// Stand-in for the NSF service: the scan. It lists the folders and documents of an NSF file's
// database (NotesStore) into the user's workload database, the SQLite file that the Lotus Notes
// providers open (GetResourceWorkLoadDatabasePath("Users", "Migration_Default", <user>, "NSF")) and
// page through, with the project's own repositories, and marks the file's scan Completed, or
// Error. Rows already listed (same SourceID) are kept, so a scan run again adds only what is new.
//
// Rows: a WorkloadFolder per mail folder (Email; Path "Inbox/Projects"), "Calendar"
// (Calendar) and "Contacts" (Contact) when the database has them; a WorkLoadFile per document
// under its folder (ParentID), named by its subject or the contact's name, CreatedOn its creation
// date, Size its bytes. SourceID is the document id that the read requests carry; FilePath is the
// NSF file's.
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.ScannerDataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WorkLoadType = PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType;

namespace NSFService
{
    public partial class NotesService
    {
        partial void Scan(NSFScannerRequest Request, NSFScannerResponse Response)
        {
            var Repository = new ScannerFileWorkLoadRepository(new RepositoryContext(
                DataProviderHelper.GetResourceWorkLoadDatabasePath("Users", "Migration_Default", Request.UserEmailID, "NSF"),
                ResourceDBType.FileWorkLoad));
            var NSFFile = Repository.FileRepo.GetByID(Request.NSFFileID);
            if (NSFFile == null)
            {
                Response.ErrorInfoList.Add(Error(ErrorCode.FILE_NOT_FOUND, nameof(ScanAsync), Request.NSFFileID.ToString(), "No NSF file " + Request.NSFFileID + " in the workload database"));
                return;
            }
            try
            {
                var Database = NotesStore.DatabaseDirectory(Request.UserEmailID, NSFFile.FilePath);
                var MailRoot = Path.Combine(Database, NotesStore.MailFolder);
                var Folders = new Dictionary<string, WorkloadFolder>();
                foreach (var Folder in NotesStore.MailFolders(Database))
                {
                    Folders.TryGetValue(Path.GetDirectoryName(Folder), out var Parent);
                    var Row = AddFolder(Repository, NSFFile.FilePath, Database, Folder, Path.GetRelativePath(MailRoot, Folder), Parent, WorkLoadType.Email);
                    Folders[Folder] = Row;
                    foreach (var Message in NotesStore.Messages(Folder))
                    {
                        var Email = NotesStore.ReadEmail(Message);
                        AddDocument(Repository, NSFFile.FilePath, Database, Message, Row, WorkLoadType.Email, Email.Subject, Email.Created, Email.LastModified, Email.SizeEstimate);
                    }
                }

                var Calendar = NotesStore.Entries(Database, NotesStore.CalendarFolder).ToList();
                if (Calendar.Count > 0)
                {
                    var Row = AddFolder(Repository, NSFFile.FilePath, Database, Path.Combine(Database, NotesStore.CalendarFolder), "Calendar", null, WorkLoadType.Calendar);
                    foreach (var Entry in Calendar)
                    {
                        var Event = NotesStore.ReadCalendar(Entry);
                        AddDocument(Repository, NSFFile.FilePath, Database, Entry, Row, WorkLoadType.Calendar, Event.Subject, Event.Created, Event.LastModified, Size(Entry, Event.AttachmentList));
                    }
                }

                var Contacts = NotesStore.Entries(Database, NotesStore.ContactsFolder).ToList();
                if (Contacts.Count > 0)
                {
                    var Row = AddFolder(Repository, NSFFile.FilePath, Database, Path.Combine(Database, NotesStore.ContactsFolder), "Contacts", null, WorkLoadType.Contact);
                    foreach (var Entry in Contacts)
                    {
                        var Contact = NotesStore.ReadContact(Entry);
                        AddDocument(Repository, NSFFile.FilePath, Database, Entry, Row, WorkLoadType.Contact, NotesStore.ContactName(Contact, Entry), Contact.Created, Contact.LastModified, Size(Entry, Contact.AttachmentList));
                    }
                }

                Repository.FileRepo.MarkExecutionStatus(NSFFile.ID, ExecutionStatus.Completed);
                Response.Result = true;
            }
            catch (Exception ex)
            {
                Repository.FileRepo.MarkExecutionStatus(NSFFile.ID, ExecutionStatus.Error);
                Response.ErrorInfoList.Add(Error(ErrorCode.LotusNotesServiceError, nameof(ScanAsync), NSFFile.FilePath, ex.Message, ex.StackTrace));
            }
        }

        private static WorkloadFolder AddFolder(IScannerFileWorkLoadRepository Repository, string NSFFilePath, string Database, string Folder, string FolderPath, WorkloadFolder Parent, WorkLoadType Type)
        {
            var SourceID = NotesStore.DocumentID(Database, Folder);
            var Row = Repository.WorkLoadFolderRepo.GetBySourceID(SourceID);
            if (Row == null)
            {
                var Time = Directory.GetLastWriteTimeUtc(Folder);
                Row = new WorkloadFolder
                {
                    Name = Path.GetFileName(FolderPath),
                    Path = FolderPath.Replace(Path.DirectorySeparatorChar, '/'),
                    SourceID = SourceID,
                    SourceParentID = Parent?.SourceID,
                    ParentID = Parent?.ID ?? 0,
                    FilePath = NSFFilePath,
                    WorkLoadType = Type,
                    CreatedOn = Time,
                    ModifiedOn = Time
                };
                Repository.WorkLoadFolderRepo.Insert(Row);
            }
            return Row;
        }

        private static void AddDocument(IScannerFileWorkLoadRepository Repository, string NSFFilePath, string Database, string Document, WorkloadFolder Folder, WorkLoadType Type, string Name, DateTime Created, DateTime Modified, long Size)
        {
            var SourceID = NotesStore.DocumentID(Database, Document);
            if (Repository.WorkLoadFileRepo.GetBySourceID(SourceID) != null) return;
            Repository.WorkLoadFileRepo.Insert(new WorkLoadFile
            {
                Name = Name,
                Path = Folder.Path + "/" + Path.GetFileName(Document),
                SourceID = SourceID,
                SourceParentID = Folder.SourceID,
                ParentID = Folder.ID,
                FilePath = NSFFilePath,
                WorkLoadType = Type,
                CreatedOn = Created,
                ModifiedOn = Modified,
                Size = Size,
                IsEOF = true
            });
        }

        private static long Size(string Entry, List<Attachment> Attachments)
        {
            return new FileInfo(Entry).Length + (Attachments?.Sum(a => (long)a.FileData.Length) ?? 0);
        }
    }
}
