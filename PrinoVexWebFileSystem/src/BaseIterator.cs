/*
 * Pages provider items out of a workload folder on disk, in one of two modes fixed at
 * construction. In folder mode GetPageData returns the whole folder tree under root/workload as
 * one page, and HasNextPage is always false. In item mode Initialize must run first: it lists the
 * files in the query's parent folder that match the query filter. Each GetPageData call then turns
 * one PageSize slice of that list into items of type T, and HasNextPage moves to the next slice.
 * ItemID and Path values use '/' as the separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;



namespace PrinoVex.Web.FileSystem
{
    /// <summary>
    /// Abstract Generic Base Iterator
    /// </summary>
    /// <typeparam name="T">Any generic form of data like EmailItem, Email, or Calendar</typeparam>
    public abstract class BaseIterator<T> : PrinoVex.Web.Common.BasePageIterator<T> where T : Web.Common.ProviderItem
    {
        /// <summary>
        /// Full paths of the matched files with '/' separators; Initialize fills it once and
        /// ItemIterator reads it by index.
        /// </summary>
        private List<String> SourceFilelist;
        private int PageIndex;
        protected PrinoVex.Web.Common.ProviderQuery ProviderQuery;
        protected readonly bool IsFolderIterator;
        protected IFileSystemBaseProvider Context;


        protected BaseIterator(IFileSystemBaseProvider Context, bool IsFolderIterator = false)
        {
            SourceFilelist = new List<string>();
            this.IsFolderIterator = IsFolderIterator;
            this.Context = Context;
            UserEmailID = Context.ContextUserEmailID;
        }
        /// <summary>
        /// A one-argument call binds here rather than to the constructor above, because C# prefers
        /// an overload that needs no default arguments; either way the result is an item-mode
        /// iterator.
        /// </summary>
        protected BaseIterator(IFileSystemBaseProvider Context)
        {
            SourceFilelist = new List<string>();
            IsFolderIterator = false;
            this.Context = Context;
            UserEmailID = Context.ContextUserEmailID;
        }
        public override List<T> GetPageData()
        {
            var strPath = Context.ContextRootPath;
            List<T> ProviderItemList = new List<T>();
            if (IsFolderIterator)
                ProviderItemList = FolderIterator();
            else
                ProviderItemList = ItemIterator(ref ProviderItemList);
            return ProviderItemList;
        }

        /// <summary>
        /// Walks the tree recursively and puts the workload folder itself first. IDs are paths
        /// relative to the root: with root /data, the folder /data/Calendar/Work gets ItemID and
        /// Path Calendar/Work and ItemName Work. Sorting by Path puts each folder before its
        /// subfolders, because its path is a prefix of theirs. The final cast yields null unless T
        /// is FolderItem.
        /// </summary>
        public List<T> FolderIterator()
        {
            List<String> DirectoryList = Directory.GetDirectories(Path.Combine(Context.ContextRootPath, Context.Workload), "*", SearchOption.AllDirectories).ToList();
            DirectoryList.Insert(0, System.IO.Path.Combine(Context.ContextRootPath, Context.Workload));

            List<PrinoVex.Web.Common.FolderItem> FolderList = DirectoryList.Select(folderentry => new Common.FolderItem(UserEmailID, folderentry)
            {
                ItemName = folderentry.Split(System.IO.Path.DirectorySeparatorChar).Last(),
                ItemID = folderentry.Substring(Context.ContextRootPath.Length + 1).Replace(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar),
                FolderType = GetFolderType(Context.Workload),
                ParentItemID = FileSystemHelper.GetParent(folderentry.Substring(Context.ContextRootPath.Length + 1)),
                Path = folderentry.Substring(Context.ContextRootPath.Length + 1).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            }).ToList();
            List<PrinoVex.Web.Common.FolderItem> FolderList1 = FolderList.OrderBy(x => x.Path).ToList();


            return (object)FolderList1 as List<T>;

        }

        public List<T> ItemIterator(ref List<T> ProviderItemList)
        {
            List<PrinoVex.Web.Common.ProviderItem> PageItems = new List<Common.ProviderItem>();

            var strPath = Context.ContextRootPath;

            String file = null;
            if (this.SourceFilelist != null)
            {
                // Takes indexes from PageIndex*PageSize up to, but not including,
                // (PageIndex+1)*PageSize, clipped to the list; with PageSize 10 and 25 files, page
                // 2 yields indexes 20 to 24.
                for (int x = PageIndex * ProviderQuery.PageSize; x < ((PageIndex + 1) * ProviderQuery.PageSize) && x < SourceFilelist.Count; x++)
                {
                    file = SourceFilelist.ElementAt(x).ToString();
                    // Splitting on '/' works because Initialize normalized the separators; Path
                    // drops the root and the separator after it.
                    PageItems.Add(new PrinoVex.Web.Common.ProviderItem(UserEmailID, file)
                    {
                        ItemName = file.Split('/').Last(),
                        ItemID = file.ToString(),
                        ParentItemID = ProviderQuery.ParentID,
                        Path = file.Substring(strPath.Length + 1).Replace(System.IO.Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                        IsPartialData = true
                    });
                }

                foreach (PrinoVex.Web.Common.ProviderItem current in PageItems)
                {
                    var item = this.ConvertToProviderItem<T>(current);
                    if (item != null)
                        ProviderItemList.Add(item);
                }
            }

            return ProviderItemList;
        }

        /// <summary>
        /// Builds T through its (string, object) constructor and copies only the ID, parent ID,
        /// name and partial-data flag; the EmbeddedItem argument is discarded.
        /// </summary>
        public virtual TItem ConvertToProviderItem<TItem>(PrinoVex.Web.Common.ProviderItem Item, Object EmbeddedItem = null) where TItem : PrinoVex.Web.Common.ProviderItem
        {
            EmbeddedItem = null;
            var item = Activator.CreateInstance(typeof(T), new object[] { UserEmailID, null }) as TItem;
            item.ItemID = Item.ItemID.ToString();
            item.ParentItemID = Item.ParentItemID.ToString();
            item.ItemName = Item.ItemName;
            item.IsPartialData = Item.IsPartialData;

            return item;
        }

        /// <summary>
        /// Only Email, Contact and Calendar get their own type; any other workload name, such as
        /// Document, maps to Mixed.
        /// </summary>
        internal Web.Common.FolderType GetFolderType(string FolderType)
        {
            var Type = Common.FolderType.Mixed;
            switch (FolderType)
            {
                case "Email":
                    Type = Common.FolderType.Email;
                    break;
                case "Contact":
                    Type = Common.FolderType.Contact;
                    break;
                case "Calendar":
                    Type = Common.FolderType.Calendar;
                    break;
                default:
                    break;

            }
            return Type;

        }


        /// <summary>
        /// Advances before it tests, so calls must alternate with GetPageData: with PageSize 10 and
        /// 25 files the index goes to 1, 2, 3 and the answers are true, true, false.
        /// </summary>
        public override bool HasNextPage()
        {
            if (!IsFolderIterator)
            {
                PageIndex++;
                return PageIndex * ProviderQuery.PageSize < SourceFilelist?.Count;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false, leaving the list empty, for a parent folder outside the root or for the
        /// workload's top folder itself. Only files directly inside the parent folder are listed.
        /// </summary>
        public override bool Initialize(Web.Common.ProviderQuery ProviderQuery)
        {
            this.ProviderQuery = ProviderQuery;
            if (!IsFolderIterator)
            {
                string FilePattern = ProviderQuery.Filter.Value;

                // If ParentID is an absolute path, Path.Combine returns it unchanged, which is why
                // the root check follows.
                var FilePath = Path.Combine(Context.ContextRootPath, this.ProviderQuery.ParentID);
                if (!IsWithinRootPath(FilePath))
                    return false;
                if (FilePath == Path.Combine(Context.ContextRootPath, Context.Workload))
                    return false;

                var ReadFiles = System.IO.Directory.GetFiles(FilePath, FilePattern, SearchOption.TopDirectoryOnly)?.ToList();
                foreach (var intFile in ReadFiles)
                {
                    SourceFilelist.Add(intFile.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                }
            }
            return true;
        }

        /// <summary>
        /// Both paths are made absolute and given one trailing separator, so a root of /data
        /// rejects /data2 but accepts /data itself. The comparison ignores case, and an empty root
        /// means the current directory.
        /// </summary>
        private bool IsWithinRootPath(string FilePath)
        {
            var rootPath = string.IsNullOrEmpty(Context.ContextRootPath) ? "." : Context.ContextRootPath;
            var fullRoot = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(FilePath) ? rootPath : FilePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }


    }
}
