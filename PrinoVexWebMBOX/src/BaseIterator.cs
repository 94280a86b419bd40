/*
 * Pages through repository entries for a provider and converts each one into a provider item.
 * Initialize stores the query, and each GetPageData call fetches one page. HasNextPage reads the
 * paging state left by the last fetch, so GetPageData must have run at least once before it is
 * called. A folder iterator lists email folders, and a file iterator lists the files under the
 * query's ParentID.
 */
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;

namespace PrinoVex.Web.MBOX
{
	public abstract class BaseIterator<T> : BasePageIterator<T> where T : ProviderItem
	{
		protected IMBOXBaseProvider Context;
		protected ProviderQuery ProviderQuery;
		protected PagedList<FileEntity> CurrentPagedList;
		protected readonly bool IsFolderIterator;

		protected BaseIterator(IMBOXBaseProvider Context, bool IsFolderIterator = false)
		{
			this.IsFolderIterator = IsFolderIterator;
			this.Context = Context;
			this.UserEmailID = Context.ContextUserEmailID;
		}

		/// <summary>
		/// The first call requests page 1, and later calls request the NextPage recorded by the
		/// previous result. Entries that ConvertToItem turns into null are dropped, so a page can
		/// hold fewer than PageSize items.
		/// </summary>
		public override List<T> GetPageData()
		{
			List<T> Result = new List<T>();
			if (IsFolderIterator)
			{
				var Folders = Context.MBOXRepository.FolderRepo.Search(new PagingParams() { PageSize = ProviderQuery.PageSize, PageNumber = CurrentPagedList == null ? 1 : CurrentPagedList.Pages.NextPage }, item => item.ItemType == ItemType.Email, ProviderQuery.OrderBy ?? "Path", ProviderQuery.OrderDescending);
				CurrentPagedList = new PagedList<FileEntity>(Folders.Items.ToList<FileEntity>(), Folders.Pages);
				foreach (FilesystemFolder Folder in Folders.Items)
				{
					T Item = Context.ConvertToItem<T>(Folder);
					if (Item == null) continue;
					Item.IsPartialData = false;
					Result.Add(Item);
				}
			}
			else
			{
				var FolderSourceID = ProviderQuery.ParentID;
				// Files always sort by Name ascending and ignore the query's OrderBy, unlike
				// folders, which default to Path.
				var Files = Context.MBOXRepository.FileRepo.Search(new PagingParams() { PageSize = ProviderQuery.PageSize, PageNumber = CurrentPagedList == null ? 1 : CurrentPagedList.Pages.NextPage }, item => item.ParentID == FolderSourceID, "Name", false);
				CurrentPagedList = new PagedList<FileEntity>(Files.Items.ToList<FileEntity>(), Files.Pages);
				foreach (FilesystemFile Item in Files.Items)
				{
					T ProvderItem = Context.ConvertToItem<T>(Item);
					if (ProvderItem == null) continue;
					ProvderItem.IsPartialData = true;
					Result.Add(ProvderItem);
				}
			}
			return Result;
		}

		public override bool HasNextPage()
		{
			return CurrentPagedList.Pages.HasNextPage;
		}

		public override bool Initialize(ProviderQuery ProviderQuery)
		{
			this.ProviderQuery = ProviderQuery;
			return true;
		}
	}
}
