/*
 * Reads and writes mail items and mail folders in an Exchange mailbox through the EWS managed API.
 * Single-item reads, paged queries and writes sit behind the provider interface. Most remote calls
 * go through ExchangeHelper.InvokeApiCall with the provider as context, and most rebuild the
 * service with InitializeUserServiceEWS before binding. Paged reads return nested iterators that
 * hold an EWS view, move its Offset forward one page per GetPageData call and report the server's
 * MoreAvailable flag from HasNextPage. The mailbox mode chooses between the archive
 * recoverable-items folders and the normal message root and deleted-items folders, and WriteFolder
 * matches folders by path against a cached folder list before it creates any.
 */
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrinoVex.Web.MicrosoftExchange
{
    public class EmailProvider : ExchangeBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// Service shared with the nested iterators, which overwrite it with a freshly initialized
        /// service before their binds. WriteFolder builds its new Folder on this field directly, so
        /// Initialize must have run first.
        /// </summary>
        ExchangeService UserServiceEWS;
        /// <summary>
        /// Cache of mailbox folders that WriteFolder searches by Path. It is filled from a full
        /// folder iteration only when null or empty, and every folder WriteFolder returns after a
        /// successful bind is appended, so it lives as long as the provider instance.
        /// </summary>
        List<FolderItem> DestinationLabels;
        /// <summary>
        /// Read
        /// </summary>
        /// <param name="ProviderSelect"></param>
        /// <returns></returns>
        /// <exception cref="ProviderException"></exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            EmailItem Item = null;
            try
            {
                // An empty ID is rejected before any server call, and the catch below wraps the
                // resulting exception in ProviderException like every other failure.
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }

                // The bind loads the MIME content along with the metadata, so the result carries
                // the raw message and not only the summary fields the paged iterator fetches.
                var propertySet = new PropertySet() { ItemSchema.DateTimeReceived, ItemSchema.DateTimeSent, ItemSchema.DateTimeCreated, ItemSchema.MimeContent, ItemSchema.ParentFolderId, EmailMessageSchema.IsRead, ItemSchema.Categories, ItemSchema.IsDraft, ItemSchema.Importance, ItemSchema.Size, ItemSchema.Subject };
                // The Flag property is requested only when the configured server version is
                // Exchange2010_SP2 or later: Exchange 2013 and on (2010 is taken without SP2).
                if (Authenticator.AuthenticationConfig.ExchangeServer.ExchangeServerVersion >= ExchangeServerVersion.EXCHANGE2013)
                {
                    propertySet.Add(ItemSchema.Flag);
                }
                // The bind runs on a freshly initialized service, and a null result is handed back
                // to the caller as null rather than treated as an error.
                var message = ExchangeHelper.InvokeApiCall<EmailProvider, EmailMessage>(() => EmailMessage.Bind(InitializeUserServiceEWS(), new ItemId(ProviderSelect.ItemID), propertySet).Result, this);
                if (message == null) return null;
                // ItemDateTime comes from the creation time converted to UTC, not from the
                // received or sent time.
                Item = new EmailItem(UserEmailID, message) { ItemID = message.Id.UniqueId, ParentItemID = message.ParentFolderId.UniqueId, SizeEstimate = message.Size, ItemName = message.Subject, IsRead = message.IsRead, ItemDateTime = message.DateTimeCreated.ToUniversalTime() };
            }
            catch (Exception ex)
            {
                // Every failure, including the empty-ID check, surfaces as ProviderException with
                // ErrorCode.ExceptionOccured and the original exception attached.
                throw new ProviderException("Error reading email", new Error(ErrorCode.ExceptionOccured, ex));
            }
            return Item;
        }

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="ProviderQuery"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            // The iterator is initialized before it is returned, so errors from folder binding and
            // filter setup are raised here, before any page is requested.
            var EmailItemsiterator = new EmailIterator(this);
            EmailItemsiterator.Initialize(ProviderQuery);
            return EmailItemsiterator;
        }

        /// <summary>
        /// ReadFolder
        /// </summary>
        /// <param name="ProviderSelect"></param>
        /// <returns></returns>
        /// <exception cref="ProviderException"></exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            FolderItem Item = null;
            try
            {
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }
                // Only the ID, display name and parent ID are requested, which is all the
                // FolderItem built below uses.
                var propertySet = new PropertySet() { FolderSchema.Id, FolderSchema.DisplayName, FolderSchema.ParentFolderId };
                var folderentry = ExchangeHelper.InvokeApiCall<EmailProvider, Folder>(() => Folder.Bind(InitializeUserServiceEWS(), new FolderId(ProviderSelect.ItemID), propertySet).Result, this);
                if (folderentry == null) return null;
                // Path is not set here, unlike the folders produced by FolderIterator, so results
                // from this method do not take part in WriteFolder's path matching.
                Item = new FolderItem(UserEmailID, folderentry) { ItemID = folderentry.Id.UniqueId, ItemName = folderentry.DisplayName, ParentItemID = folderentry.ParentFolderId.UniqueId, FolderType = FolderType.MailFolder };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error reading email Folder", new Error(ErrorCode.ExceptionOccured, ex));
            }
            return Item;
        }

        /// <summary>
        /// ReadFolder
        /// </summary>
        /// <param name="ProviderQuery"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            // Initialization binds the root folder and the deleted-items folder here, before the
            // first page is fetched.
            var FolderItemsiterator = new FolderIterator(this);
            FolderItemsiterator.Initialize(ProviderQuery);
            return FolderItemsiterator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Write(EmailItem Item)
        {
            EmailItem ItemToReturn = null;
            EmailMessage destinationMessage = null;
            EmailMessage sourceMessage = null;
            try
            {
                // Beyond ValidateWriteItem, the write needs a parent value (a folder ID or the
                // literal ROOT) and the EWS message object carried in Item.Item.
                ValidateWriteItem(Item);
                if (string.IsNullOrEmpty(Item.ParentItemID) || Item.Item == null)
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }
                bool result = ExchangeHelper.InvokeApiCall<EmailProvider, bool>(() =>
                    {
                        try
                        {
                            destinationMessage?.Delete(DeleteMode.HardDelete).Wait();
                        }
                        catch (Exception)
                        {
                        }
                        var service = InitializeUserServiceEWS();
                        // The message object comes from the caller and is retargeted. Its
                        // service's URL, impersonated user and credentials are overwritten with
                        // this provider's, which changes the caller's object, so the save lands in
                        // this mailbox.
                        sourceMessage = (EmailMessage)Item.Item;
                        sourceMessage.Service.Url = service.Url;
                        sourceMessage.Service.ImpersonatedUserId = service.ImpersonatedUserId;
                        sourceMessage.Service.Credentials = service.Credentials;

                        // Inner-exception messages that report a stored object type different from
                        // a plain message, such as meeting responses, requests and cancellations.
                        // A save that fails with one of these counts as success.
                        string[] messages = {
                                            "The type of the object in the store (MeetingResponse) does not match that of the local object (Message).",
                                            "The type of the object in the store (MeetingRequest) does not match that of the local object (Message).",
                                            "The type of the object in the store (MeetingCancellation) does not match that of the local object (Message).",
                                            "Operation would change object type, which is not permitted."
                                          };
                        Task task = null;
                        try
                        {
                            // ROOT maps to the archive recoverable-items root in OneDrive mode and
                            // to the message folder root otherwise. Any other parent value is
                            // passed to Save as a folder ID.
                            var folder = ProviderResourceContext.MailboxMode == MailboxMode.OneDrive ? WellKnownFolderName.ArchiveRecoverableItemsRoot : WellKnownFolderName.MsgFolderRoot;
                            if (Item.ParentItemID == "ROOT")
                            {
                                task = sourceMessage.Save(folder);
                            }
                            else
                            {
                                task = sourceMessage.Save(Item.ParentItemID);
                            }
                            // Waiting makes the save synchronous. Wait throws on failure, so
                            // whenever this line returns normally the following IsCompleted check
                            // yields true.
                            task.Wait();
                            return task.IsCompleted;
                        }
                        catch (Exception ex) when (messages.Contains(ex.InnerException.Message))
                        {
                            // The mismatch is treated as success, and the EmailItem built below
                            // reads the message ID through a null-conditional, so its ItemID can
                            // be null.
                            return true;
                        }
                        catch (Exception ex) when (ex.InnerException.Message.Contains("Invalid MIME content"))
                        {
                            // The outer catch wraps this ProviderException again with
                            // ExceptionOccured, so callers find InvalidMIMEContent one level down
                            // in the error chain.
                            throw new ProviderException("Invalid MIME content", new Error(ErrorCode.InvalidMIMEContent, ex));
                        }
                    }, this);

                // A false result gives null instead of an exception.
                if (result == false) return null;
                // Only ItemID comes from the saved message; the thread, size and date metadata are
                // copied from the input item.
                ItemToReturn = new EmailItem(UserEmailID, sourceMessage) { ItemID = sourceMessage.Id?.UniqueId, ParentItemID = Item.ParentItemID, ThreadID = Item.ThreadID, SizeEstimate = Item.SizeEstimate, ItemDateTime = Item.ItemDateTime };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing email", new Error(ErrorCode.ExceptionOccured, ex));
            }
            return ItemToReturn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Dictionary<string, EmailItem> Write(List<EmailItem> Items)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            Folder folder = null;
            // The folder object is created before any lookup and is saved only when no existing
            // folder in the cache matches the requested path.
            var Destinationfolder = new Folder(UserServiceEWS) { DisplayName = Item.ItemName };
            // OneDrive mode uses the standard mail folder class, and the other modes use a custom
            // class string.
            if (ProviderResourceContext.MailboxMode == MailboxMode.OneDrive)
            {
                Destinationfolder.FolderClass = "IPF.Note";
            }
            else
            {
                Destinationfolder.FolderClass = "IPF.MyCustomFolderClass";
            }

            Task task = null;
            try
            {
                // The cache is filled in pages of up to 500 folders, looping until the iterator
                // reports no more pages.
                var query = new ProviderQuery() { PageSize = 500 };
                var userServiceEWS = InitializeUserServiceEWS();
                if (DestinationLabels == null || DestinationLabels.Count == 0)
                {
                    DestinationLabels = new List<FolderItem>();
                    // The do-while fetches at least one page, because HasNextPage stays false
                    // until a fetch has set the results.
                    var FolderItemsIterator2 = ReadFolder(query);
                    do
                    {
                        DestinationLabels.AddRange(FolderItemsIterator2.GetPageData());
                    } while (FolderItemsIterator2.HasNextPage());
                }
                // Matching uses exact Path equality, and a hit binds the existing folder instead
                // of creating another. For example, a request with Path \Projects reuses a cached
                // folder whose Path is \Projects.
                var SystemFolder = DestinationLabels.FirstOrDefault(f => f.Path == Item.Path);
                if (SystemFolder != null)
                {
                    var propertySet = new PropertySet() { FolderSchema.Id, FolderSchema.DisplayName, FolderSchema.ParentFolderId };
                    folder = ExchangeHelper.InvokeApiCall<EmailProvider, Folder>(() => Folder.Bind(userServiceEWS, new FolderId(SystemFolder.ItemID), propertySet).Result, this);
                }
                else
                {
                    // ROOT maps to a root folder the same way as in Write; any other parent value
                    // is used as the folder ID to save under.
                    var FolderName = ProviderResourceContext.MailboxMode == MailboxMode.OneDrive ? WellKnownFolderName.ArchiveRecoverableItemsRoot : WellKnownFolderName.MsgFolderRoot;
                    var wasFolderprepared = ExchangeHelper.InvokeApiCall<EmailProvider, bool>(() =>
                    {
                        if (Item.ParentItemID == "ROOT")
                        {
                            task = Destinationfolder.Save(FolderName);
                        }
                        else
                        {
                            task = Destinationfolder.Save(Item.ParentItemID);
                        }
                        task.Wait();
                        return task.IsCompleted;
                    }, this);

                    // After a successful save, the new folder is bound again by its
                    // server-assigned ID to get its display name and parent ID as stored.
                    if (wasFolderprepared)
                    {
                        var propertySet = new PropertySet() { FolderSchema.Id, FolderSchema.DisplayName, FolderSchema.ParentFolderId };
                        folder = ExchangeHelper.InvokeApiCall<EmailProvider, Folder>(() => Folder.Bind(userServiceEWS, new FolderId(Destinationfolder.Id?.UniqueId), propertySet).Result, this);
                    }
                }

            }
            catch (Exception ex) when (ex.InnerException.Message == "A folder with the specified name already exists.")
            {
                // On a name collision at the server, the cache is searched by path and a match is
                // returned as it is, skipping the append below. Without a match, the collision is
                // reported as an error.
                var FolderContaining = DestinationLabels.Find(stringToCheck => stringToCheck.Path == Item.Path);
                if (FolderContaining != null)
                {
                    return FolderContaining;
                }
                throw new ProviderException("Error writing email folder", new Error(ErrorCode.ExceptionOccured, ex));
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing email folder", new Error(ErrorCode.ExceptionOccured, ex));
            }

            // Path is copied from the requested item rather than read from the server, so later
            // cache lookups compare against the caller's own paths.
            var provideritem = new FolderItem(UserEmailID, folder) { ItemID = folder.Id?.UniqueId, ParentItemID = folder.ParentFolderId.UniqueId, ItemName = folder.DisplayName, FolderType = FolderType.MailFolder, Path = Item.Path };
            // Appending the result lets later writes with the same Path find it in the cache
            // without another server lookup.
            DestinationLabels?.Add(provideritem);
            if (ProviderResourceContext.MailboxMode == MailboxMode.OneDrive)
            {
                DestinationLabels?.Add(provideritem);
            }
            return provideritem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<EmailItem> Initialize()
        {
            try
            {
                // Base initialization runs before the service is created. The service is then kept
                // for WriteFolder and shared with the iterators.
                base.Initialize();
                UserServiceEWS = InitializeUserServiceEWS();
                return this;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error Initialize email provider", new Error(ErrorCode.ExceptionOccured, ex));
            }
        }
        /// <summary>
        /// Pages through the mail folders under a mode-dependent root folder, filtered by folder
        /// class, and skips folders whose path is under deleted items.
        /// </summary>
        public class FolderIterator : BasePageIterator<FolderItem>
        {
            readonly EmailProvider Context;
            Folder ParentFolder;
            FindFoldersResults FoldersResults;
            SearchFilter.SearchFilterCollection FilterCollection;
            FolderView objFoldView;
            string DeletedItemID = null;
            /// <summary>
            /// Extended string property fetched with each folder. Its value becomes FolderItem.Path
            /// and decides whether a folder is dropped as deleted.
            /// </summary>
            ExtendedPropertyDefinition ExtendedFolderPath = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            [MethodImpl(MethodImplOptions.NoInlining)]
            public FolderIterator(EmailProvider Context)
            {
                this.Context = Context;
                base.UserEmailID = this.Context.UserEmailID;
                base.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<FolderItem> GetPageData()
            {
                List<FolderItem> ItemsValue = new List<FolderItem>();
                string FolderPath = null;
                try
                {
                    // Each call fetches one page from the parent folder using the class filter and
                    // the current view offset, then moves the offset so the next call returns the
                    // following page.
                    FoldersResults = ExchangeHelper.InvokeApiCall<EmailProvider, FindFoldersResults>(() => ParentFolder.FindFolders(FilterCollection, objFoldView).Result, Context);
                    if (FoldersResults != null)
                    {
                        // Folders without the path property are skipped, and so are those whose
                        // lower-cased path starts with \deleted items, which removes that folder
                        // and its subfolders. The shared FolderPath is set by TryGetProperty in
                        // Where and read in Select for the same element, which works because LINQ
                        // streams each element through both steps before moving to the next.
                        ItemsValue = FoldersResults.Folders.Where(folderentry => folderentry.TryGetProperty(ExtendedFolderPath, out FolderPath) && !FolderPath.ToLower().StartsWith("\\deleted items")).Select(folderentry => new FolderItem(Context.UserEmailID, folderentry) { ParentItemID = folderentry.ParentFolderId.UniqueId, ItemName = folderentry.DisplayName, ItemID = folderentry.Id.UniqueId, Path = FolderPath, FolderType = FolderType.MailFolder }).ToList();
                    }
                    // The offset moves even when the page is empty. For example, with PageSize 500
                    // successive calls read from offsets 0, 500 and 1000.
                    objFoldView.Offset = objFoldView.Offset + objFoldView.PageSize;
                    return ItemsValue;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error getting email folder page data", new Error(ErrorCode.ExceptionOccured, ex));
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                // Returns false before the first GetPageData call, because FoldersResults is still
                // null then.
                return FoldersResults != null && FoldersResults.MoreAvailable;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                try
                {
                    // The search starts at the archive recoverable-items root in OneDrive mode and
                    // at the message folder root otherwise. The bind also refreshes the provider's
                    // shared service.
                    var folderName = Context.ProviderResourceContext.MailboxMode == MailboxMode.OneDrive ? WellKnownFolderName.ArchiveRecoverableItemsRoot : WellKnownFolderName.MsgFolderRoot;
                    ParentFolder = ExchangeHelper.InvokeApiCall<EmailProvider, Folder>(() => { Context.UserServiceEWS = Context.InitializeUserServiceEWS(); return Folder.Bind(Context.UserServiceEWS, folderName).Result; }, Context);
                    // OR collection: a folder matches when its class equals any entry of the
                    // comma-separated EmailFolderClass constant.
                    FilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
                    foreach (string folderClass in ExchangeConstant.EmailFolderClass.Split(','))
                    {
                        var filter = new SearchFilter.IsEqualTo(FolderSchema.FolderClass, folderClass);
                        FilterCollection.Add(filter);
                    }
                    objFoldView = new FolderView(ProviderQuery.PageSize);
                    objFoldView.PropertySet = new PropertySet(FolderSchema.Id, FolderSchema.DisplayName, FolderSchema.ParentFolderId, ExtendedFolderPath);
                    // Deep traversal returns every descendant, not just direct children, so paging
                    // covers the whole tree under the parent folder.
                    objFoldView.Traversal = FolderTraversal.Deep;
                    var wellKnownFolderName = Context.ProviderResourceContext.MailboxMode == MailboxMode.OneDrive ? WellKnownFolderName.ArchiveRecoverableItemsDeletions : WellKnownFolderName.DeletedItems;
                    // This bind is made directly, not through InvokeApiCall, and its ID is kept in
                    // DeletedItemID.
                    var DeletedItemsFolder = Folder.Bind(Context.UserServiceEWS, wellKnownFolderName).Result;
                    DeletedItemID = DeletedItemsFolder?.Id.UniqueId;
                    return true;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error Initialize email provider", new Error(ErrorCode.ExceptionOccured, ex));
                }
            }
        }
        /// <summary>
        /// Pages through the items of one folder, filtered by item class and optionally by an
        /// inclusive date range, and returns summary-only EmailItems.
        /// </summary>
        public class EmailIterator : BasePageIterator<EmailItem>
        {
            readonly EmailProvider Context;
            ItemView ItemView;
            SearchFilter.SearchFilterCollection FilterCollection;
            FindItemsResults<Item> ItemsResults;
            string FolderID;
            /// <summary>
            /// Token seen when the folder was last bound in OneDrive mode. GetPageData compares it
            /// with the authenticator's current token.
            /// </summary>
            string CurrentOauthToken;
            Folder EWSFolder;
            [MethodImpl(MethodImplOptions.NoInlining)]
            public EmailIterator(EmailProvider Context)
            {
                this.Context = Context;
                base.UserEmailID = this.Context.UserEmailID;
                base.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<EmailItem> GetPageData()
            {
                var ItemsValue = new List<EmailItem>();
                try
                {
                    // Each page rebuilds the service and binds the folder again. Both branches
                    // bind, so in OneDrive mode the token comparison only decides whether
                    // CurrentOauthToken is updated.
                    ItemsResults = ExchangeHelper.InvokeApiCall<EmailProvider, FindItemsResults<Item>>(() => { Context.UserServiceEWS = Context.InitializeUserServiceEWS(); if (Context.ProviderResourceContext.MailboxMode == MailboxMode.OneDrive && CurrentOauthToken != Context.Authenticator.Token) { InitializeEWSFolder(); CurrentOauthToken = Context.Authenticator.Token; } else { InitializeEWSFolder(); } return EWSFolder.FindItems(FilterCollection, ItemView).Result; }, Context);
                    if (ItemsResults != null && ItemsResults.Items.Count > 0)
                    {
                        // Items are marked IsPartialData because the view loads only the ID,
                        // subject, parent, creation time and size; Read(ProviderSelect) returns
                        // the full content.
                        ItemsValue = ItemsResults.Items.Select(Message => new EmailItem(Context.UserEmailID, Message) { ItemID = Message.Id.UniqueId, ParentItemID = Message.ParentFolderId.UniqueId, ItemDateTime = Message.DateTimeCreated.ToUniversalTime(), ItemName = Message.Subject, SizeEstimate = Message.Size, IsPartialData = true }).ToList();
                    }
                    // The view moves forward by one page size per call, for example from offset 0
                    // to 50 with PageSize 50, whether or not items came back.
                    ItemView.Offset = ItemView.Offset + ItemView.PageSize;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error getting email Items page data", new Error(ErrorCode.ExceptionOccured, ex));
                }
                return ItemsValue;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                // Returns false until the first page has been fetched, and afterwards reports the
                // server's MoreAvailable flag.
                return ItemsResults != null && ItemsResults.MoreAvailable;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                SearchFilter f1 = null;
                SearchFilter f2 = null;
                try
                {
                    // ParentID names the folder to search, and it is bound at once, so an invalid
                    // ID fails here rather than on the first page.
                    FolderID = ProviderQuery.ParentID;
                    InitializeEWSFolder();
                    var OrFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
                    FilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
                    ItemView = null;
                    // The view starts at offset 0 counted from the beginning, and GetPageData
                    // moves it forward.
                    ItemView = new ItemView(ProviderQuery.PageSize, 0, OffsetBasePoint.Beginning);
                    ItemView.PropertySet = new PropertySet(ItemSchema.Id, ItemSchema.Subject, ItemSchema.ParentFolderId, ItemSchema.DateTimeCreated, ItemSchema.Size);
                    // A date filter is added only when both From and To are set; with only one
                    // bound, no date filter applies. Both bounds are inclusive and converted to
                    // UTC.
                    if (ProviderQuery.From != null)
                    {
                        if (ProviderQuery.To != null)
                        {
                            // Filter.Value picks the date field by property name, and any unlisted
                            // value falls back to DateTimeCreated. For example, the value
                            // DateTimeSent keeps items whose sent time lies between From and To.
                            switch (ProviderQuery.Filter.Value)
                            {
                                case nameof(ItemSchema.DateTimeReceived):
                                    f1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, ProviderQuery.From.Value.ToUniversalTime());
                                    f2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ProviderQuery.To.Value.ToUniversalTime());
                                    break;
                                case nameof(ItemSchema.DateTimeCreated):
                                    f1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, ProviderQuery.From.Value.ToUniversalTime());
                                    f2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, ProviderQuery.To.Value.ToUniversalTime());
                                    break;
                                case nameof(ItemSchema.DateTimeSent):
                                    f1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, ProviderQuery.From.Value.ToUniversalTime());
                                    f2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, ProviderQuery.To.Value.ToUniversalTime());
                                    break;
                                default:
                                    f1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, ProviderQuery.From.Value.ToUniversalTime());
                                    f2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, ProviderQuery.To.Value.ToUniversalTime());
                                    break;
                            }
                            FilterCollection.Add(f1);
                            FilterCollection.Add(f2);
                        }
                    }
                    // The item class must equal one entry of the comma-separated EmailItemClass
                    // constant, and this OR group is ANDed with any date bounds.
                    foreach (string itemClass in ExchangeConstant.EmailItemClass.Split(','))
                    {
                        var filter = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, itemClass);
                        OrFilter.Add(filter);
                    }
                    FilterCollection.Add(OrFilter);
                    if (Context.ProviderResourceContext.MailboxMode == MailboxMode.OneDrive)
                    {
                        // Seeds the token so that the first page in OneDrive mode compares against
                        // the token in force at setup.
                        CurrentOauthToken = Context.Authenticator.Token;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error Initialize email provider", new Error(ErrorCode.ExceptionOccured, ex));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void InitializeEWSFolder()
            {
                // The field is cleared first, then set both inside the lambda and from its return
                // value. Load fetches the folder's properties after the bind.
                EWSFolder = null;
                EWSFolder = ExchangeHelper.InvokeApiCall<EmailProvider, Folder>(() => { Context.UserServiceEWS = Context.InitializeUserServiceEWS(); EWSFolder = Folder.Bind(Context.UserServiceEWS, FolderID).Result; EWSFolder.Load().Wait(); return EWSFolder; }, Context);
            }
        }
    }
}
