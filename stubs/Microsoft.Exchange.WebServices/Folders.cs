// Stand-in for Exchange Web Services: folders, views, find results and search filters. A folder
// is a directory of the mailbox (see MailboxStore.cs); finding reads the directories and item
// files, keeps what the filter matches, sorts, and returns the page the view asks for.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service) : base(service)
        {
        }

        public static Task<Folder> Bind(ExchangeService service, FolderId id) => Bind(service, id, new PropertySet(BasePropertySet.FirstClassProperties));

        public static Task<Folder> Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return MailboxStore.Run(() => MailboxStore.BindFolder(service, id, propertySet));
        }

        public FolderId Id => Get<FolderId>(FolderSchema.Id);

        public FolderId ParentFolderId => Get<FolderId>(FolderSchema.ParentFolderId);

        public string DisplayName { get => Get<string>(FolderSchema.DisplayName); set => Set(FolderSchema.DisplayName, value); }

        /// <summary>A folder saved without a class takes its parent's (IPF.Note under the root).</summary>
        public string FolderClass { get => Get<string>(FolderSchema.FolderClass); set => Set(FolderSchema.FolderClass, value); }

        public Task<FindFoldersResults> FindFolders(SearchFilter searchFilter, FolderView view)
        {
            return MailboxStore.Run(() => MailboxStore.FindFolders(Service, Id, searchFilter, view));
        }

        public Task<FindItemsResults<Item>> FindItems(SearchFilter searchFilter, ItemView view)
        {
            return MailboxStore.Run(() => MailboxStore.FindItems(Service, Id, searchFilter, view));
        }

        /// <summary>Reloads every property of the folder from the store.</summary>
        public Task Load()
        {
            return MailboxStore.Run(() =>
            {
                var loaded = MailboxStore.BindFolder(Service, Id, new PropertySet(BasePropertySet.FirstClassProperties));
                Values.Clear();
                foreach (var pair in loaded.Values) Values[pair.Key] = pair.Value;
                foreach (var property in loaded.Extended) Extended.Set(property.PropertyDefinition, property.Value);
                IsDirty = false;
                return true;
            });
        }

        /// <summary>Creates the folder under the given parent; a sibling of the same name (any case) is refused.</summary>
        public Task Save(FolderId parentFolderId)
        {
            return MailboxStore.Run(() => MailboxStore.SaveFolder(this, parentFolderId));
        }
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service) : base(service)
        {
            Values[FolderSchema.FolderClass.Name] = "IPF.Appointment";
        }

        public static new Task<CalendarFolder> Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return MailboxStore.Run(() =>
            {
                var folder = MailboxStore.BindFolder(service, id, propertySet);
                return folder as CalendarFolder ?? throw new ServiceResponseException(
                    $"The type of the object in the store ({folder.GetType().Name}) does not match that of the local object (CalendarFolder).", ServiceError.ErrorObjectTypeMismatch);
            });
        }
    }

    public abstract class PagedView
    {
        internal PagedView(int pageSize, int offset)
        {
            if (pageSize <= 0) throw new ArgumentOutOfRangeException(nameof(pageSize), "The page size must be greater than 0.");
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; }

        public int Offset { get; set; }

        public PropertySet PropertySet { get; set; }

        /// <summary>Cuts the page out of the whole result; more is available when something lies past it.</summary>
        internal List<T> Page<T>(IList<T> all, out bool moreAvailable)
        {
            var page = all.Skip(Math.Max(Offset, 0)).Take(PageSize).ToList();
            moreAvailable = Math.Max(Offset, 0) + page.Count < all.Count;
            return page;
        }
    }

    public sealed class ItemView : PagedView
    {
        public ItemView(int pageSize) : base(pageSize, 0)
        {
        }

        public ItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint) : base(pageSize, offset)
        {
        }

        public OrderByCollection OrderBy { get; } = new OrderByCollection();
    }

    public sealed class FolderView : PagedView
    {
        public FolderView(int pageSize) : base(pageSize, 0)
        {
        }

        public FolderTraversal Traversal { get; set; }
    }

    public sealed class OrderByCollection
    {
        internal List<PropertyDefinitionBase> Keys { get; } = new List<PropertyDefinitionBase>();

        public void Add(PropertyDefinitionBase propertyDefinition, SortDirection sortDirection)
        {
            Keys.Add(propertyDefinition);
        }
    }

    public sealed class FindItemsResults<TItem> where TItem : Item
    {
        internal FindItemsResults(IEnumerable<TItem> items, bool moreAvailable)
        {
            Items = new Collection<TItem>(items.ToList());
            MoreAvailable = moreAvailable;
        }

        public Collection<TItem> Items { get; }

        public bool MoreAvailable { get; }
    }

    public sealed class FindFoldersResults
    {
        internal FindFoldersResults(IEnumerable<Folder> folders, bool moreAvailable)
        {
            Folders = new Collection<Folder>(folders.ToList());
            MoreAvailable = moreAvailable;
        }

        public Collection<Folder> Folders { get; }

        public bool MoreAvailable { get; }
    }

    /// <summary>
    /// Filters are matched against all the properties the store holds for an object, whatever the
    /// view loads. Text compares without regard to case, times in UTC; a missing value never matches.
    /// </summary>
    public abstract class SearchFilter
    {
        internal abstract bool Matches(Func<PropertyDefinitionBase, object> valueOf);

        internal static int? Compare(object actual, object wanted)
        {
            if (actual == null || wanted == null) return null;
            if (actual is DateTime actualTime)
            {
                var wantedTime = wanted is DateTime time ? time : DateTime.Parse(wanted.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                return MailboxStore.ToUtc(actualTime).CompareTo(MailboxStore.ToUtc(wantedTime));
            }
            if (actual is string || wanted is string)
                return string.Compare(Convert.ToString(actual, CultureInfo.InvariantCulture), Convert.ToString(wanted, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            if (actual is Enum && wanted is Enum)
                return Convert.ToInt64(actual).CompareTo(Convert.ToInt64(wanted));
            if (actual is IComparable comparable)
                return comparable.CompareTo(Convert.ChangeType(wanted, actual.GetType(), CultureInfo.InvariantCulture));
            return null;
        }

        public sealed class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property;
            private readonly object value;

            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> valueOf) => Compare(valueOf(property), value) == 0;
        }

        public sealed class IsGreaterThanOrEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property;
            private readonly object value;

            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> valueOf) => Compare(valueOf(property), value) >= 0;
        }

        public sealed class IsLessThanOrEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property;
            private readonly object value;

            public IsLessThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> valueOf) => Compare(valueOf(property), value) <= 0;
        }

        /// <summary>An empty collection matches everything.</summary>
        public sealed class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator logicalOperator;
            private readonly List<SearchFilter> filters = new List<SearchFilter>();

            public SearchFilterCollection(LogicalOperator logicalOperator)
            {
                this.logicalOperator = logicalOperator;
            }

            public void Add(SearchFilter searchFilter) => filters.Add(searchFilter);

            internal override bool Matches(Func<PropertyDefinitionBase, object> valueOf)
            {
                if (filters.Count == 0) return true;
                return logicalOperator == LogicalOperator.And ? filters.All(f => f.Matches(valueOf)) : filters.Any(f => f.Matches(valueOf));
            }
        }
    }
}
