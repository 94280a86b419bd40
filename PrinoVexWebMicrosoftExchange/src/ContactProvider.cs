/*
 * Reads and writes contacts and contact folders in one user's Exchange mailbox through the EWS
 * managed API. Initialize must run first, because it sets UserServiceEWS, which both nested
 * iterators read directly. Single reads bind one item or folder by id. Query reads hand back a
 * paging iterator that is already initialized, and the caller pulls pages with GetPageData and
 * checks HasNextPage. WriteFolder fills a name-keyed folder cache through that iterator before it
 * reuses or creates a folder. Most server calls go through ExchangeHelper.InvokeApiCall, and
 * failures surface as ProviderException with ErrorCode.UnKnownError.
 */
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Web.MicrosoftExchange
{
    public class ContactProvider : ExchangeBaseProvider<ContactItem>, IContactProvider<ContactItem>
    {
        /// <summary>
        /// Set by Initialize; both iterators reach it through their Context, so a query read before
        /// Initialize would find it unset.
        /// </summary>
        public ExchangeService UserServiceEWS;
        #region private members

        /// <summary>
        /// Lazily filled by WriteFolder with every contact folder found by the folder iterator;
        /// once non-empty it is never refreshed, and folders created later are not added to it.
        /// </summary>
        private List<FolderItem> DestinationFolders { get; set; }

        #endregion
        /// <summary>
        /// Read contact item from user mailbox

        /// </summary>

        /// <param name="ProviderSelect"> selector item</param>

        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            ContactItem returnItem = null;
            byte[] sourceProfilePhotoBytes = null;
            // Collects non-fatal problems from attachment loading and photo reading, so a contact
            // is still returned with these attached as warnings instead of failing the whole read.
            List<Error> AttachmentError = new List<Error>();
            try
            {
                //if the id is null or empty
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }
                // First-class properties with a text body type, so the body arrives as plain text
                // rather than HTML.
                PropertySet propertySet =
                    new PropertySet(BasePropertySet.FirstClassProperties)
                    {
                        RequestedBodyType = BodyType.Text
                    };
               
                Contact sourceContact = ExchangeHelper.InvokeApiCall(new InvokeApi<Contact>(() =>
                {
                    // Blocks on the asynchronous bind with .Result; any failure ends up in the
                    // catch below and is rewrapped.
                    return Contact.Bind(InitializeUserServiceEWS(), new ItemId(ProviderSelect.ItemID), propertySet).Result;
                }), this);

                // A null bind result gives null to the caller rather than an exception.
                if (sourceContact == null)
                {
                    return null;
                }
                #region Attachment
                // Attachments must be loaded before the photo is read, because
                // FileAttachment.Content is filled only by loading the attachment.
                LoadAttachment(sourceContact, ref AttachmentError);
               
                ReadContactPhotoData(sourceContact, out sourceProfilePhotoBytes, ref AttachmentError);               
                #endregion
                // The creation time is converted to UTC so it matches the UTC filtering used by
                // the query iterator.
                returnItem = new ContactItem(this.UserEmailID, sourceContact)
                {
                    ItemID = sourceContact.Id.UniqueId,
                    ParentItemID = sourceContact.ParentFolderId.UniqueId,
                    ItemName = sourceContact.DisplayName,
                    Photobytes = sourceProfilePhotoBytes,
                    ItemDateTime = sourceContact.DateTimeCreated.ToUniversalTime()
                };
                Helper.AddWarningErrortoItem(returnItem, AttachmentError);
            }
            catch (Exception ex)
            {
                // Every exception is wrapped here, including the InvalidArguementException for an
                // empty id, so callers see only ProviderException.
                throw new ProviderException("Error reading contact", new Error(ErrorCode.UnKnownError, ex));
            }
            return returnItem;
        }
        /// <summary>
        /// Loads each attachment in its own call; a failure on one is recorded and the loop goes on
        /// to the next, while the outer catch records failures in walking the collection itself.
        /// </summary>
        private void LoadAttachment(Contact sourceContact, ref List<Error> AttachmentError)
        {
            try
            {
                for (int cnt = 0; cnt < sourceContact.Attachments.Count; cnt++)
                {
                    try
                    {
                        ExchangeHelper.InvokeApiCall(new InvokeApi<ServiceResponseCollection<GetAttachmentResponse>>(() =>
                        {
                            return sourceContact.Attachments[cnt].Load().Result;
                        }), this);
                    }
                    catch (Exception Ex)
                    {
                        AttachmentError.Add(new Error(ErrorCode.UnKnownError, new ProviderException("Error While loading  Attachments", new Error(ErrorCode.UnKnownError, Ex))));
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                AttachmentError.Add(new Error(ErrorCode.UnKnownError, new ProviderException("Error While loading  Attachments", new Error(ErrorCode.UnKnownError, ex))));
            }

        }
        /// <summary>
        /// Scans all attachments for a file attachment flagged as the contact photo; with several
        /// such attachments the last one wins, and with none the bytes stay null.
        /// </summary>
        private void ReadContactPhotoData(Contact sourceContact, out byte[] sourceProfilePhotoBytes, ref List<Error> AttachmentError)
        {
            sourceProfilePhotoBytes = null;
            try
            {
                for (int cnt = 0; cnt < sourceContact.Attachments.Count; cnt++)
                {
                    // The runtime type name is compared exactly, so only objects whose class is
                    // named FileAttachment pass the check before the cast.
                    if (sourceContact.Attachments[cnt]?.GetType().Name == "FileAttachment")
                    {
                        FileAttachment fileAttachment = (FileAttachment)sourceContact.Attachments[cnt];
                        if (fileAttachment.IsContactPhoto)
                        {
                            sourceProfilePhotoBytes = fileAttachment.Content;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                AttachmentError.Add(new Error(ErrorCode.UnKnownError, new ProviderException("Error Reading contact profile Attachments", new Error(ErrorCode.UnKnownError, Ex))));
            }
        }

        /// <summary>
        /// It will read contact all contact matching filter criteria
        /// </summary>
        /// <param name="ProviderQuery"></param>
        /// <remarks>
        /// System.DateTime used for filtering is converted to UTC format.

        /// </remarks>

        public override IPageIterator<ContactItem> Read(ProviderQuery ProviderQuery)
        {
            // The iterator is initialized before it is returned, so its first GetPageData call
            // already uses the query's folder, page size and filters.
            ContactIterator pageIterator = new ContactIterator(this);
            pageIterator.Initialize(ProviderQuery);
            return pageIterator;
        }
        /// <summary>
        /// Read contact folder 

        /// </summary>
        /// <param name="ProviderSelect">id of selector item</param>

        /// <returns>if contact folder is returned</returns>
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            FolderItem returnItem = null;
            try
            {
                //if the id is null or empty
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }

                // Only id, name and parent are requested, which is all the returned FolderItem
                // uses.
                PropertySet propertySet =
                   new PropertySet()
                   {
                       FolderSchema.Id,
                       FolderSchema.DisplayName,
                       FolderSchema.ParentFolderId
                   };
                Folder searchFolder = ExchangeHelper.InvokeApiCall(new InvokeApi<Folder>(() =>
                {
                    return Folder.Bind(InitializeUserServiceEWS(), new FolderId(ProviderSelect.ItemID), propertySet).Result;
                }), this);

                if (searchFolder == null)
                {
                    return null;
                }
                // A folder read by id is marked ReadOnly, while WriteFolder marks its result
                // ReadWrite and the folder iterator marks System.
                returnItem = new FolderItem(this.UserEmailID, searchFolder)
                {
                    ItemID = searchFolder.Id.UniqueId,
                    ItemName = searchFolder.DisplayName,
                    ParentItemID = searchFolder.ParentFolderId.UniqueId,
                    FolderType = FolderType.ReadOnly
                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error reading Contact Folder", new Error(ErrorCode.UnKnownError, ex));
            }
            return returnItem;
        }
        /// <summary>
        /// Return iterator to read all contact folders of the mailbox, except those
        /// directly under deleted items
        /// </summary>
        /// <param name="ProviderQuery">


        /// contain page size
        /// </param>
        /// <returns>page iterator</returns>
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            FolderIterator pageIterator = new FolderIterator(this);
            pageIterator.Initialize(ProviderQuery);
            return pageIterator;
        }
        #region operation write

        /// <summary>
        /// Item.Item must hold an EWS Contact; it is saved under the current user's endpoint,
        /// impersonation and credentials, into the Contacts folder for parent "ROOT" or into the
        /// folder whose id is ParentItemID.
        /// </summary>
        public override ContactItem Write(ContactItem Item)
        {
            Contact ConvertedContactItem = null;
            ContactItem returnItem = null;
            try
            {
                ValidateWriteItem(Item);

                //if the id is null or empty
                if (string.IsNullOrEmpty(Item.ParentItemID) || Item.Item == null)
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }
                bool isvalid = ExchangeHelper.InvokeApiCall(new InvokeApi<bool>(() =>
                {
                    ExchangeService objESB = InitializeUserServiceEWS();
                    ConvertedContactItem = (Contact)Item.Item;
                    // These settings are copied onto the contact's own service object so the save
                    // goes to this provider's mailbox whatever service the contact was built with.
                    ConvertedContactItem.Service.Url = objESB.Url;
                    ConvertedContactItem.Service.ImpersonatedUserId = objESB.ImpersonatedUserId;
                    ConvertedContactItem.Service.Credentials = objESB.Credentials;
                    Task task = null;

                    WellKnownFolderName objwellknownFolder = WellKnownFolderName.Contacts;
                    if (Item.ParentItemID == "ROOT")
                    {
                        task = ConvertedContactItem.Save(objwellknownFolder);
                    }
                    else
                    {
                        task = ConvertedContactItem.Save(new FolderId(Item.ParentItemID));
                    }
                    // Wait blocks until the save finishes; a failed save throws here and reaches
                    // the outer catch.
                    task.Wait();
                    return task.IsCompleted;
                }), this);
                if (!isvalid)
                {
                    return null;
                }
                // The id is read from the saved contact, which EWS fills after a save; size and
                // date come from the input item, not from the server.
                returnItem = new ContactItem(this.UserEmailID, ConvertedContactItem)
                {
                    ItemID = ConvertedContactItem.Id?.UniqueId,
                    ParentItemID = Item.ParentItemID,
                    SizeEstimate = Item.SizeEstimate,
                    ItemDateTime = Item.ItemDateTime
                };

            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing contact", new Error(ErrorCode.UnKnownError, ex));
            }
            return returnItem;
        }

        /// <summary>
        /// Only single-item writes are supported; batch writes always throw.
        /// </summary>
        public override Dictionary<string, ContactItem> Write(List<ContactItem> Items)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region folder operation
        /// <summary>
        /// Create a Folder

        /// </summary>

        /// <param name="Item">Folder item</param>

        public override FolderItem WriteFolder(FolderItem Item)
        {
            // The folder class IPF.Contact set below makes Exchange treat a newly saved folder as
            // a contacts folder.
            Folder Destinationfolder = new Folder(UserServiceEWS);
            Destinationfolder.DisplayName = Item.ItemName;

            FolderItem returnItem = null;
            Destinationfolder.FolderClass = "IPF.Contact";
            Task task = null;
            try
            {
                ExchangeService UserServiceEWS = InitializeUserServiceEWS();

                // The cache is filled at most once while it stays non-empty; the do-while fetches
                // the first page before HasNextPage is checked, because the iterator reports no
                // next page until a page has been read.
                if (DestinationFolders == null || DestinationFolders.Count == 0)
                {
                    DestinationFolders = new List<FolderItem>();
                    // Pages of 500 folders; the iterator moves its offset by 500 on each
                    // GetPageData call.
                    IPageIterator<FolderItem> pageIterator = ReadFolder(new ProviderQuery() { PageSize = 500 });
                    do
                    {
                        DestinationFolders.AddRange(pageIterator.GetPageData());
                    }
                    while (pageIterator.HasNextPage());

                }

                // The match is by display name alone, using ordinal case-sensitive equality, and
                // ignores the requested parent; for example, an existing "Team" folder anywhere in
                // the mailbox is reused instead of a new "Team" being created under
                // Item.ParentItemID.
                FolderItem systemfolder = DestinationFolders.FirstOrDefault(f => f.ItemName == Item.ItemName);

                if (systemfolder != null)
                {
                    PropertySet propertySet =
                       new PropertySet()
                       {
                           FolderSchema.Id,
                           FolderSchema.DisplayName,
                           FolderSchema.ParentFolderId
                       };
                    // The existing folder is bound again so the result carries its server id and
                    // parent.
                    Destinationfolder = ExchangeHelper.InvokeApiCall(new InvokeApi<Folder>(() =>
                    {
                        return Folder.Bind(UserServiceEWS, new FolderId(systemfolder.ItemID), propertySet).Result;
                    }), this);
                }
                else
                {
                    WellKnownFolderName FolderName = WellKnownFolderName.Contacts;

                    bool isvalid = ExchangeHelper.InvokeApiCall(new InvokeApi<bool>(() =>
                    {
                        // "ROOT" maps to the well-known Contacts folder; any other value is taken
                        // as a folder id.
                        if (Item.ParentItemID == "ROOT")
                        {
                            task = Destinationfolder.Save(FolderName);
                        }
                        else
                        {
                            task = Destinationfolder.Save(new FolderId(Item.ParentItemID));
                        }
                        task.Wait();
                        return task.IsCompleted;
                    }), this);

                    if (isvalid)
                    {

                        PropertySet propertySet =
                           new PropertySet()
                           {
                               FolderSchema.Id,
                               FolderSchema.DisplayName,
                               FolderSchema.ParentFolderId
                           };

                        // Bound again after the save to read back the server-assigned id and
                        // ParentFolderId.
                        Destinationfolder = ExchangeHelper.InvokeApiCall(new InvokeApi<Folder>(() =>
                        {
                            return Folder.Bind(UserServiceEWS, new FolderId(Destinationfolder.Id?.UniqueId), propertySet).Result;
                        }), this);
                    }
                }


                // The Path is copied from the request, not read from the server.
                returnItem = new FolderItem(this.UserEmailID, Destinationfolder)
                {
                    ItemID = Destinationfolder.Id?.UniqueId,
                    ParentItemID = Destinationfolder.ParentFolderId.UniqueId,
                    ItemName = Destinationfolder.DisplayName,
                    FolderType = FolderType.ReadWrite,
                    Path = Item.Path

                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing contact folder", new Error(ErrorCode.UnKnownError, ex));
            }
            return returnItem;
        }
        #endregion
        #region authentication
        /// <summary>
        /// Opens the connection to user mailbox. It requires mailbox UserPrincipalName (UPN) and Authenticator 
        /// configured at the time provider bean creation
        /// </summary>
        /// <returns>provider bean for future invocations</returns>     
        public override IProvider<ContactItem> Initialize()
        {
            try
            {
                // The base initialization runs before the service is built, since
                // InitializeUserServiceEWS depends on the state that it sets up.
                base.Initialize();
                UserServiceEWS = InitializeUserServiceEWS();
                return this;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error Initialize contact provider", new Error(ErrorCode.UnKnownError, ex));
            }            
        }  
        #endregion
        #region iterator
        /// <summary>
        /// Searches the whole tree below the message folder root for folders of the contact folder
        /// class, dropping those whose direct parent is Deleted Items; the view offset and the last
        /// result are kept between calls.
        /// </summary>
        public class FolderIterator : BasePageIterator<FolderItem>
        {
            private readonly ContactProvider Context;
            private Folder ParentFolder;
            FindFoldersResults FoldersResults;
            FolderView objFoldView;
            SearchFilter SearchFilter = null;
            private string DeletedItemID;
            public FolderIterator(ContactProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;

                this.Authenticator = Context.Authenticator;

            }
            #region function GetPageData
            public override List<FolderItem> GetPageData()
            {
                List<FolderItem> returnItem = new List<FolderItem>();
                try
                {
                    FoldersResults = ExchangeHelper.InvokeApiCall(new InvokeApi<FindFoldersResults>(() =>
                    {
                        // Each call reuses the same filter and view, so paging depends on the
                        // offset advanced at the end of this method.
                        return ParentFolder.FindFolders(SearchFilter, objFoldView).Result;
                    }), this);

                    if (FoldersResults != null)
                    {
                        // Only the direct parent is compared with the Deleted Items id, so contact
                        // folders nested deeper under Deleted Items are still returned.
                        returnItem = FoldersResults.Folders.Where(folderentry => folderentry?.ParentFolderId?.UniqueId != DeletedItemID).Select(folderentry => new FolderItem(Context.UserEmailID, folderentry)
                        {

                            ParentItemID = folderentry.ParentFolderId.UniqueId,
                            ItemName = folderentry.DisplayName,
                            ItemID = folderentry.Id.UniqueId,
                            FolderType = FolderType.System

                        }).ToList();
                    }
                    // The offset moves by a full page after every call, whatever the number
                    // returned; with PageSize 500, calls use offsets 0, 500, 1000.
                    objFoldView.Offset += objFoldView.PageSize;
                    return returnItem;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error getting Calender folder page data", new Error(ErrorCode.UnKnownError, ex));
                }

            }
            #endregion
            /// <summary>
            /// Returns false until GetPageData has run once, because FoldersResults starts null.
            /// </summary>
            public override bool HasNextPage()
            {
                if (FoldersResults == null)
                {
                    return false;
                }
                return FoldersResults.MoreAvailable;
            }
            #region function Initialize
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                try
                {
                    // This bind is called directly rather than through InvokeApiCall and uses
                    // Context.UserServiceEWS, so the provider must already be initialized.
                    ParentFolder = Folder.Bind(Context.UserServiceEWS, WellKnownFolderName.MsgFolderRoot).Result;
                    objFoldView = new FolderView(ProviderQuery.PageSize);
                    objFoldView.PropertySet = new PropertySet(FolderSchema.Id,
                        FolderSchema.DisplayName,
                        FolderSchema.ParentFolderId,
                        FolderSchema.FolderClass);
                    objFoldView.Traversal = FolderTraversal.Deep;
                    SearchFilter = new SearchFilter.IsEqualTo(FolderSchema.FolderClass, ExchangeConstant.ContactFolderClass);

                    // The Deleted Items id is captured once here for the parent filter used in
                    // GetPageData.
                    var sprocessedFolder = Folder.Bind(Context.UserServiceEWS, WellKnownFolderName.DeletedItems).Result;
                    DeletedItemID = sprocessedFolder?.Id.UniqueId;
                    return true;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error initialize contact folder iterator", new Error(ErrorCode.UnKnownError, ex));
                }
            }
            #endregion
        }
        /// <summary>
        /// Pages through the items of the ParentID folder in ascending creation order, limited to
        /// the configured contact item classes and, when given, a creation date range.
        /// </summary>
        public class ContactIterator : BasePageIterator<ContactItem>
        {
            private readonly ContactProvider Context;
            ItemView ItemView;
            SearchFilter.SearchFilterCollection FilterCollection = null;
            private FindItemsResults<Item> ItemsResults = null;
            private string ParentID;


            public ContactIterator(ContactProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = Context.Authenticator;
            }
            #region function GetPageData
            /// <summary>
            /// Return next page data if available otherwise retuns empty list
            /// </summary>
            /// <returns>List of contact</returns>
            public override List<ContactItem> GetPageData()
            {
                List<ContactItem> returnItem = new List<ContactItem>();
                try
                {
                    ItemsResults = ExchangeHelper.InvokeApiCall(new InvokeApi<FindItemsResults<Item>>(() =>
                    {
                        // The search is scoped to the folder id taken from the query during
                        // Initialize.
                        return Context.UserServiceEWS.FindItems(ParentID, FilterCollection, ItemView).Result;
                    }), this);

                    if (ItemsResults != null && ItemsResults.Items.Count > 0)
                    {
                        // Only the view's properties are loaded, hence IsPartialData; each found
                        // item is cast to Contact, so an item of another type throws and is
                        // rewrapped below.
                        returnItem = ItemsResults.Items.Select(ContactItem => new ContactItem(Context.UserEmailID, ContactItem)
                        {
                            ItemID = ContactItem.Id.UniqueId,
                            ParentItemID = ContactItem.ParentFolderId.UniqueId,
                            ItemName = ((Contact)ContactItem).DisplayName,
                            ItemDateTime = ContactItem.DateTimeCreated.ToUniversalTime(),
                            IsPartialData = true
                        }).ToList();
                    }

                    // The offset advances by PageSize after each call, as in the folder iterator.
                    ItemView.Offset += ItemView.PageSize;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error getting contact page data", new Error(ErrorCode.UnKnownError, ex));
                }
                return returnItem;
            }
            #endregion
            public override bool HasNextPage()
            {
                if (ItemsResults == null)
                {
                    return false;
                }
                return ItemsResults.MoreAvailable;
            }
            #region initialize
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                SearchFilter Filter1 = null;
                SearchFilter Filter2 = null;
                try
                {
                    // The OR collection gathers one equality per item class and is added as a
                    // single member of the AND collection, next to the date bounds.
                    SearchFilter.SearchFilterCollection SFCF = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
                    FilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
                    ParentID = ProviderQuery.ParentID;
                    ItemView = new ItemView(ProviderQuery.PageSize);
                    ItemView.PropertySet = new PropertySet(
                        ItemSchema.Id,
                        ContactSchema.DisplayName,
                        ItemSchema.ParentFolderId,
                        ItemSchema.DateTimeCreated,
                        ItemSchema.Size);

                    ItemView.OrderBy.Add(ItemSchema.DateTimeCreated, SortDirection.Ascending);
                    // The date range is applied only when both From and To are set; with From set
                    // and To null, no date filter is added at all.
                    if (ProviderQuery.From.HasValue)
                    {
                        if (ProviderQuery.To.HasValue)
                        {
                            // Both bounds are inclusive and are converted to UTC before they are
                            // compared with the server's creation times.
                            Filter1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, ProviderQuery.From.Value.ToUniversalTime());
                            Filter2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, ProviderQuery.To.Value.ToUniversalTime());

                            FilterCollection.Add(Filter1);
                            FilterCollection.Add(Filter2);
                        }
                    }
                    // ExchangeConstant.ContactItemClass is split on commas without trimming, so
                    // two classes "A,B" give (class equals A OR class equals B), and any space
                    // next to a comma stays inside the class name.
                    string[] itemclass = ExchangeConstant.ContactItemClass.Split(',');
                    foreach (string class1 in itemclass)
                    {
                        SearchFilter Filtervar3 = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, class1);

                        SFCF.Add(Filtervar3);
                    }
                    FilterCollection.Add(SFCF);
                    return true;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error Initialize Contact provider", new Error(ErrorCode.UnKnownError, ex));
                }
            }
            #endregion
        }
        #endregion
    }
}
