/*
 * Pages through NSF file and folder records held in the local repository and turns each one into a
 * provider item of type T. Initialize must be called first to set the query. Each GetPageData call
 * then fetches one page and keeps its paging state in CurrentPagedList, which both chooses the
 * next page number and answers HasNextPage. A folder iterator returns folder records of the
 * provider's workload type or of email. An item iterator returns file records under the query's
 * parent and within its date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ScannerDataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using PrinoVex.Web.ScannerDataProvider.Repositories;
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;

namespace PrinoVex.Web.LotusNotes
{
    public abstract class BaseIterator<T> : BasePageIterator<T>
                                            where T : ProviderItem
    {

        protected ILotusNotesBaseProvider provider;
        protected ProviderQuery ProviderQuery;
        protected PagedList<FileEntity> CurrentPagedList;
        /// <summary>
        /// Set once in the constructor; it chooses the folder branch or the item branch in
        /// GetPageData.
        /// </summary>
        protected readonly bool IsFolderIterator;

        #region ctor

        protected BaseIterator(ILotusNotesBaseProvider Context,bool IsFolderIterator = false)
        {
            this.IsFolderIterator = IsFolderIterator;
            this.provider = Context;
            this.UserEmailID = Context.ContextUserEmailID;
        }
        #endregion

        public override List<T> GetPageData()
        {
            var Items = new List<T>();
            if (IsFolderIterator)
            {
                var repo = provider.LotusNotesRepository.WorkLoadFolderRepo;

                // get the folder data
                var res = repo.Search(new PagingParams()
                {
                    PageSize = ProviderQuery.PageSize,
                    PageNumber = CurrentPagedList == null ? 1 : CurrentPagedList.Pages.NextPage
                },
                    "NSFFile", item => (int)item.WorkLoadType == (int)GetWorkLoadType() || (int)item.WorkLoadType == (int)WorkLoadType.Email, ProviderQuery.OrderBy ?? "Path", ProviderQuery.OrderDescending);
                // Saving the page info lets the next call ask for the following page through its
                // NextPage value; the first call, with no saved list, asks for page 1.
                CurrentPagedList = new PagedList<FileEntity>(res.Items.ToList<FileEntity>(), res.Pages);

                foreach (var x in res.Items)
                {
                    var y = provider.ConvertToItem<T>(x as WorkloadFolder);
                    // Records that ConvertToItem cannot turn into a T are skipped, so a page can
                    // return fewer items than PageSize.
                    if (y == null) continue;
                    y.IsPartialData = false;
                    y.Path = x.Path;
                    Items.Add(y);
                }
            }
            else
            {
                ItemGetPageData(ref Items);
            }
            return Items;
        }

        protected PagedList<WorkLoadFile> ItemGetPageData(ref List<T> ProviderItems, bool IsPartialData = true)
        {
            // ROOT maps to parent ID 0; any other ParentID must parse as a 64-bit integer, or
            // Convert throws.
            long parentid = ProviderQuery.ParentID == "ROOT" ? 0 : Convert.ToInt64(ProviderQuery.ParentID);

            // Applying Ranges From And To Filters
            DateTime From = ProviderQuery.From ?? DateTime.MinValue;
            // Missing bounds become the extreme DateTime values, so an open side of the range
            // matches every CreatedOn.
            DateTime To = ProviderQuery.To ?? DateTime.MaxValue;

            var repo = provider.LotusNotesRepository.WorkLoadFileRepo;

            var res = repo.Search(new PagingParams()
            {
                PageSize = ProviderQuery.PageSize,
                PageNumber = CurrentPagedList == null ? 1 : CurrentPagedList.Pages.NextPage
            },
                "NSFFile",
                item => (int)item.WorkLoadType == (int)GetWorkLoadType() &&
                        item.ParentID == parentid && From <= item.CreatedOn &&
                        item.CreatedOn <= To,
                    ProviderQuery.OrderBy, ProviderQuery.OrderDescending);
            CurrentPagedList = new PagedList<FileEntity>(res.Items.ToList<FileEntity>(), res.Pages);


            // convert items
            foreach (var x in res.Items)
            {
                // Items are partial by default and take the stored file size as their size
                // estimate.
                var y = provider.ConvertToItem<T>(x, IsPartialData);
                if (y == null) continue;
                y.SizeEstimate = x.Size;
                ProviderItems.Add(y);
            }

            return res;
        }

        public override bool HasNextPage()
        {
            // Throws NullReferenceException if called before the first GetPageData, because
            // CurrentPagedList is still null then.
            return CurrentPagedList.Pages.HasNextPage;
        }

        public override bool Initialize(ProviderQuery ProviderQuery)
        {
            this.ProviderQuery = ProviderQuery;
            // Any ordering the caller supplied is replaced, so pages come sorted by creation time.
            this.ProviderQuery.OrderBy = "CreatedOn";
            return true;
        }

        public PrinoVex.Web.ScannerDataProvider.Model.WorkLoadType GetWorkLoadType()
        {
            return provider.GetLotusDocumentType();
        }
    }
}
