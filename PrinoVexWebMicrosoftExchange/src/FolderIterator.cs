/*
 * Finds calendar folders anywhere under the mailbox's top folder and returns them one page at a
 * time, for the calendar provider that owns it. Initialize binds the root folder, builds a
 * deep-traversal folder view and an Or filter on folder class, and records the Deleted Items
 * folder id. Each GetPageData call runs FindFolders on the root with that view and filter. It
 * drops folders sitting directly in Deleted Items and maps the rest to FolderItem objects, then
 * advances the view's offset by one page. HasNextPage uses the last result's MoreAvailable flag,
 * so Initialize has to come before any paging call.
 */
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.MicrosoftExchange
{
    public class FolderIterator : BasePageIterator<FolderItem>
    {
        #region "Variable Declaration"
        /// <summary>
        /// Private variable used to get/set parent instance object
        /// </summary>
        private readonly CalendarProvider Context;
        /// <summary>
        /// Private variable used to get/set parent Folder object
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.Folder ParentFolder;
        /// <summary>
        /// Result of the latest FindFolders call; HasNextPage reads it, and it is null until the
        /// first page is fetched.
        /// </summary>
        private FindFoldersResults FoldersResults;
        /// <summary>
        /// Id of the Deleted Items folder; folders whose direct parent has this id are left out of
        /// each page.
        /// </summary>
        private string DeletedItemID;
        /// <summary>
        /// Private variable used to page size data for Calender Folder.
        /// </summary>
        private FolderView objFoldView;
        /// <summary>
        /// Or group that matches a folder whose class equals any configured calendar folder class.
        /// </summary>
        private SearchFilter.SearchFilterCollection SearchFilterCollection;

        #endregion "Variable Declaration"

        #region "Constructor"

        /// <summary>
        /// Public constructor used to create new FolderIterator instance.
        /// </summary>
        /// <param name="Context"></param>
        public FolderIterator(CalendarProvider Context)
        {
            this.Context = Context;
            //Set user mail id in base
            this.UserEmailID = this.Context.UserEmailID;
            //Set Authenticator instance in base
            this.Authenticator = this.Context.Authenticator;
        }

        #endregion "Constructor"

        #region "PagerController Overrides"

        public override List<FolderItem> GetPageData()
        {
            List<FolderItem> OutputList = new List<FolderItem>();
            try
            {
                FoldersResults = ExchangeHelper.InvokeApiCall<FolderIterator, FindFoldersResults>(() =>
                {
                    // Searches beneath the root folder bound in Initialize, applying the class
                    // filter and the current offset.
                    return ParentFolder.FindFolders(SearchFilterCollection, objFoldView).Result;
                }, this);
                if (FoldersResults != null)
                {
                    // Only direct children of Deleted Items are removed; a folder nested deeper
                    // has another parent id and is kept. Because the filter runs after paging, a
                    // page can hold fewer folders than the page size.
                    OutputList = FoldersResults.Folders.Where(folderentry => (folderentry?.ParentFolderId?.UniqueId) != DeletedItemID)
                        .Select(folderentry =>
                        {
                            return new FolderItem(Context.UserEmailID, folderentry)
                            {
                                ParentItemID = folderentry.ParentFolderId.UniqueId,
                                ItemName = folderentry.DisplayName,
                                ItemID = folderentry.Id.UniqueId,
                                FolderType = PrinoVex.Web.Common.FolderType.CalendarForm,
                            };
                        }).ToList();
                }
                // FolderView is a class, so this local is the same view object, and the increment
                // moves objFoldView's offset for the next call.
                FolderView FolderView = objFoldView;
                FolderView.Offset += objFoldView.PageSize;
                return OutputList;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting Calender folder page data", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        /// <summary>
        /// False until GetPageData has run once.
        /// </summary>
        public override bool HasNextPage()
        {
            return FoldersResults != null && FoldersResults.MoreAvailable;
        }

        public override bool Initialize(ProviderQuery ProviderQuery)
        {
            try
            {
                // The top of the mailbox folder tree; .Result blocks until the bind completes, and
                // a failure falls to the catch below.
                ParentFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(Context.UserServiceEWS, WellKnownFolderName.MsgFolderRoot).Result;
                //Set page size in view
                objFoldView = new FolderView(ProviderQuery.PageSize);
                //Set property set in view
                objFoldView.PropertySet = new PropertySet(FolderSchema.Id, FolderSchema.DisplayName, FolderSchema.ParentFolderId, FolderSchema.FolderClass);
                // Deep traversal searches all descendant folders, not only the immediate children
                // of the root.
                objFoldView.Traversal = FolderTraversal.Deep;

                SearchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
                // Each comma-separated entry of ExchangeConstant.CalendarFolderClass becomes one
                // equality test on FolderClass.
                foreach (var frm in ExchangeConstant.CalendarFolderClass.Split(','))
                {
                    SearchFilter FolderTypeFilter = new SearchFilter.IsEqualTo(FolderSchema.FolderClass, frm);
                    SearchFilterCollection.Add(FolderTypeFilter);
                }
                //get Deleted folder id
                Microsoft.Exchange.WebServices.Data.Folder DeletedFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(Context.UserServiceEWS, WellKnownFolderName.DeletedItems).Result;
                DeletedItemID = DeletedFolder?.Id.UniqueId;
                return true;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error Initialize Calender provider", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        #endregion "PagerController Overrides"
    }
}
