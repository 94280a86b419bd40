using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.PST.DataProvider.Model;
using PrinoVex.Web.PST.DataProvider.Model.Paging;

namespace PrinoVex.Web.PST
{
	/// <summary>
	/// Pages over what the scan recorded of the user's data files: the folders of the provider's
	/// item type, or the items of the folder whose SourceID is ProviderQuery.ParentID, oldest
	/// first. Initialize must run before the first GetPageData.
	/// </summary>
	public abstract class BaseIterator<T> : BasePageIterator<T> where T : ProviderItem
	{
		protected IPSTBaseProvider Context;
		protected ProviderQuery ProviderQuery;
		protected PagedList<FileEntity> CurrentPagedList;
		protected readonly bool IsFolderIterator;

		protected BaseIterator(IPSTBaseProvider Context, bool IsFolderIterator = false)
		{
			this.IsFolderIterator = IsFolderIterator;
			this.Context = Context;
			this.UserEmailID = Context.ContextUserEmailID;
		}

		public override List<T> GetPageData()
		{
			// The first call asks for page 1, each later one for the page after the last.
			PagingParams Paging = new PagingParams() { PageSize = ProviderQuery.PageSize, PageNumber = CurrentPagedList == null ? 1 : CurrentPagedList.Pages.NextPage };
			List<FileEntity> Entities;
			if (IsFolderIterator)
			{
				ItemType FolderType = Context.GetPSTDocumentType();
				var Folders = Context.PSTRepository.FolderRepo.Search(Paging, item => item.ItemType == FolderType, ProviderQuery.OrderBy ?? "Path", ProviderQuery.OrderDescending);
				Entities = Folders.Items.ToList<FileEntity>();
				CurrentPagedList = new PagedList<FileEntity>(Entities, Folders.Pages);
			}
			else
			{
				// An unknown folder matches no item.
				long ParentID = Context.PSTRepository.FolderRepo.GetBySourceID(ProviderQuery.ParentID)?.ID ?? -1;
				var Files = Context.PSTRepository.FileRepo.Search(Paging, item => item.ParentID == ParentID, ProviderQuery.OrderBy ?? "ItemDateTime", ProviderQuery.OrderDescending);
				Entities = Files.Items.ToList<FileEntity>();
				CurrentPagedList = new PagedList<FileEntity>(Entities, Files.Pages);
			}
			List<T> Result = new List<T>();
			foreach (FileEntity Entity in Entities)
			{
				// Items come back partial: their content is read later through Read(ProviderSelect).
				T Item = Context.ConvertToItem<T>(Entity, !IsFolderIterator);
				if (Item == null) continue;
				Item.IsPartialData = !IsFolderIterator;
				Result.Add(Item);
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
