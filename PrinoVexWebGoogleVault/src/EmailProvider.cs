/*
 * Reads email messages out of PST archives produced by Google Vault exports. The provider's
 * Initialize opens any PST files already in the user's download folder and registers them in a
 * GoogleVaultPSTIterator, keyed by each store's record key. That one iterator object is shared
 * with every EmailIterator. Each EmailIterator triggers a fresh export, registers newly downloaded
 * archives, and pages through them with IteratePst until no archive is left unprocessed.
 * Read(ProviderSelect) looks up a single message by record key and message id, and FolderIterator
 * offers one fixed Inbox folder. Initialize must run before Read(ProviderQuery), because the
 * shared iterator is created there.
 */
using Aspose.Email.Storage.Pst;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Vault.v1;
using Google.Apis.Vault.v1.Data;
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using FileInfo = System.IO.FileInfo;
using System.Net.Mail;
using System.Net.Mime;
using Aspose.Email.Mapi;

namespace PrinoVex.Web.GoogleVault
{
    public class EmailProvider : GoogleVaultBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// The part of the query's ContentType before the first slash, set by Read(ProviderQuery);
        /// the value "DownloadContent" switches the iterators to download-only mode.
        /// </summary>
        public string ProjectContent { get; set; }

        /// <summary>
        /// The second slash-separated part of ContentType; lowercased, it becomes the file
        /// extension searched for in the export folder, so "PST" gives "*.pst".
        /// </summary>
        public string ExportMode { get; set; }

        /// <summary>
        /// Shared with every EmailIterator, so archives registered or marked processed by one
        /// iterator are seen by the provider and by later iterators.
        /// </summary>
        public GoogleVaultPSTIterator PSTIterator { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<EmailItem> Initialize()
        {
            // The base call validates the Aspose license and returns null; its result is ignored
            // here and the provider returns itself.
            base.Initialize();
            // The iterator is created only once, so calling Initialize again keeps the archives
            // already registered and adds or replaces entries by record key.
            if (this.PSTIterator == null)
            {
                this.PSTIterator = new GoogleVaultPSTIterator(this.UserEmailID);
                this.PSTIterator.ExportPayloads = new Dictionary<string, PSTManager>();
            }
            var path = GoogleVaultConstant.DefaultDownloadPath + "/" + this.UserEmailID + "/MAIL";
            if (Directory.Exists(path))
            {
                var di = new DirectoryInfo(path);
                foreach (var file in di.GetFiles("*.pst", SearchOption.AllDirectories))
                {
                    var pst = PersonalStorage.FromFile(file.FullName);
                    // The store's record key, as a string, is the dictionary key and the first
                    // segment of every ItemID. A second file with the same key overwrites the
                    // earlier entry.
                    var RecordKey = pst.Store.Properties[MapiPropertyTag.PR_RECORD_KEY].ToString();
                    this.PSTIterator.ExportPayloads[RecordKey] =
                        new PSTManager() { FileHandle = pst, FileName = file.FullName, IsProccessed = false };
                }
            }
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Close()
        {
            // Disposes the file handles held in the dictionary in parallel. The null-conditional
            // chain makes this a no-op when Initialize never ran. The method returns true in every
            // case.
            this.PSTIterator?.ExportPayloads?.Values.AsParallel().ForAll(activeFile => activeFile?.FileHandle?.Dispose());
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            var emailItem = (EmailItem)null;
            MapiMessage message = null;
            try
            {
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException(
                        "The ItemID for the invocation is either Null or Empty");
                }

                // Only the first slash separates the two parts, so "K1/abc@host/x" gives RecordKey
                // "K1" and MessageId "abc@host/x". An ItemID with no slash makes Substring throw,
                // and that exception is wrapped like the others below.
                var RecordKey = ProviderSelect.ItemID.Split('/')[0];
                var MessageId = ProviderSelect.ItemID.Substring(RecordKey.Length + 1);

                // ItemID has the form "RecordKey/MessageId"; only the Inbox subfolder of the
                // archive under RecordKey is searched for the message whose internet message id,
                // without its angle brackets, is MessageId.
                message = PSTIterator.ExportPayloads[RecordKey].FileHandle.RootFolder.GetSubFolder("Inbox", true)
                    .EnumerateMapiMessages().FirstOrDefault(Mapimsg => Mapimsg.InternetMessageId?.Trim(new char[] { '<', '>' }) == MessageId);
                // A missing record key fails earlier with a dictionary lookup exception; a key
                // that is present but has no matching message reaches the else branch.
                if (message != null)
                {
                    var AsoseMessage = PSTIterator.ExtractEmailMessage(message);
                    // ParentItemID "INBOX" matches the single folder FolderIterator reports.
                    // SizeEstimate comes from the stored message-size property rather than from
                    // the extracted message.
                    emailItem = new EmailItem(this.UserEmailID, AsoseMessage)
                    { ItemID = ProviderSelect.ItemID, ParentItemID = "INBOX", ItemName = message.Subject, SizeEstimate = message.Properties[MapiPropertyTag.PR_MESSAGE_SIZE].GetLong()};
                    return emailItem;
                }
                else
                {
                    throw new Exception("Item ID does not matched");
                }
            }
            catch (Exception exception)
            {
                // Every failure, including the argument and no-match cases thrown above, reaches
                // the caller as a ProviderException with OPERATION_FAILED and the original
                // exception attached.
                throw new ProviderException("Error reading email", new Error(ErrorCode.OPERATION_FAILED, exception));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            // ContentType must contain at least one slash: "DownloadContent/PST" works, while
            // "PST" alone throws when index 1 is read.
            this.ProjectContent = (ProviderQuery.ContentType.Split('/'))[0];

            this.ExportMode = (ProviderQuery.ContentType.Split('/'))[1];

            // PageSize is set on the shared iterator, so it also applies to any earlier
            // EmailIterator still paging.
            this.PSTIterator.PageSize = ProviderQuery.PageSize;
            EmailIterator lbi = new EmailIterator(this);
            // Whether Initialize found any archive is not checked; HasNextPage and GetPageData
            // report what is available.
            lbi.Initialize(ProviderQuery);
            return lbi;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            var rv = new FolderIterator(this);
            rv.Initialize(ProviderQuery);
            return rv;

        }

        // Iterators  
        /// <summary>  
        /// This is the iterator for the page iterator  
        /// Based on the query the page iterator will fetch the data from the source endpoint  
        /// </summary>  
        public class EmailIterator : BasePageIterator<EmailItem>
        {
            private readonly EmailProvider Context;
            private ProviderQuery ProviderQuery { get; set; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public EmailIterator(EmailProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                // Stored for the iterator's lifetime; the export below runs once per Initialize
                // call.
                this.ProviderQuery = ProviderQuery;
                GoogleVaultExport googleVaultExport = new GoogleVaultExport(this.Authenticator, this.UserEmailID);
                googleVaultExport.Initialize(ProviderQuery);
                // The provider itself is passed so that the export step can use its settings while
                // building the download folder path.
                var directorypath = googleVaultExport.GetEmailExportPath(Context);
                var directory = new DirectoryInfo(directorypath);
                var extension = Context.ExportMode.ToLower();
                var fileList = directory.GetFiles($"*.{extension}", SearchOption.AllDirectories);
                // In download mode the files only need to exist: true means at least one file with
                // the chosen extension was found, and none of them is opened or registered.
                if (Context.ProjectContent == "DownloadContent")
                {
                    if (fileList == null)
                    {
                        return false;
                    }
                    return fileList.Length != 0;
                }
                else
                {
                    if (fileList != null)
                    {
                        for (int i = 0; i < fileList.Length; i++)
                        {
                            var file = fileList[i];
                            // Archives are matched by full path, so a file opened by the
                            // provider's Initialize or by an earlier iterator is not opened a
                            // second time.
                            if (Context.PSTIterator.ExportPayloads.Values.Where(x => x.FileName == file.FullName)
                                    .Count() == 0)
                            {
                                var pst = PersonalStorage.FromFile(file.FullName);
                                var RecordKey = pst.Store.Properties[MapiPropertyTag.PR_RECORD_KEY].ToString();
                                Context.PSTIterator.ExportPayloads[RecordKey] =
                                    new PSTManager() { FileHandle = pst, FileName = file.FullName, IsProccessed = false };
                            }
                        }
                    }
                }
                // Reached only outside download mode; true when the shared iterator could select
                // an archive to read from.
                if (Context.PSTIterator.GetSetNextActivePST() != null)
                    return true;
                return false;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<EmailItem> GetPageData()
            {
                // Download mode yields a null page instead of an empty list, so callers must allow
                // for null.
                if (Context.ProjectContent == "DownloadContent")
                {
                    return null;
                }
                else
                {
                    // The page comes from the shared iterator's current archive, using the
                    // PageSize set in Read(ProviderQuery).
                    var emailItem = Context.PSTIterator.IteratePst();
                    return emailItem;
                }
               
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                // More pages exist while any registered archive still has IsProccessed false, so
                // paging ends only after IteratePst has marked every archive. Archives the
                // provider opened during Initialize count too.
                return Context.PSTIterator.ExportPayloads.Any(e => !e.Value.IsProccessed);
            }
        }

        /// <summary>  
        /// This is the iterator for the page iterator  
        /// Based on the query the page iterator will fetch the data from the source endpoint  
        /// </summary>  
        public class FolderIterator : BasePageIterator<FolderItem>
        {
            private readonly EmailProvider Context;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FolderIterator(EmailProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<FolderItem> GetPageData()
            {
                // Always one folder, Inbox under ROOT, whose ItemID "INBOX" is the ParentItemID
                // given to messages read by ItemID.
                var result = new List<FolderItem> {new FolderItem(this.UserEmailID, null)
                { FolderType = FolderType.Mail, IsPartialData = false, ItemID = "INBOX", ItemName = "Inbox", ParentItemID = "ROOT" } };
                return result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                // The single fixed folder fits in one page.
                return false;
            }
        }
    }
}
