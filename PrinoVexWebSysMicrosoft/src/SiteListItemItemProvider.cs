using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The items of a site's list: ParentIDPath's [site, list], else the list ParentID in the
    /// provider's resource. Items carry Graph ListItems with their fields.
    /// </summary>
    public class SiteListItemItemProvider : MicrosoftBaseProvider<SiteListItemItem>, ISiteListItemItemProvider<SiteListItemItem>
    {
        public override SiteListItemItem Read(ProviderSelect ProviderSelect)
        {
            string SiteID = ResourceOr(ProviderSelect.ParentIDPath?.ElementAtOrDefault(0));
            string ListID = ProviderSelect.ParentIDPath?.ElementAtOrDefault(1) ?? ProviderSelect.ParentID;
            return Invoke(Client => ToItem(ListID, Client.GetListItem(SiteID, ListID, ProviderSelect.ItemID)), "Error reading list item");
        }

        public override IPageIterator<SiteListItemItem> Read(ProviderQuery ProviderQuery)
        {
            string SiteID = ResourceOr(ProviderQuery.ParentIDPath?.ElementAtOrDefault(0));
            string ListID = ProviderQuery.ParentIDPath?.ElementAtOrDefault(1) ?? ProviderQuery.ParentID;
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<ListItem> Page = Invoke(Client => Client.ListListItems(SiteID, ListID, Top, SkipToken), "Error getting list item page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(i => ToItem(ListID, i)).ToList();
            });
        }

        /// <summary>
        /// Adds the item's fields to the list ParentItemID of the provider's site.
        /// </summary>
        public override SiteListItemItem Write(SiteListItemItem Item)
        {
            ListItem Source = Item.Item as ListItem ?? new ListItem();
            return Invoke(Client => ToItem(Item.ParentItemID, Client.CreateListItem(UserEmailID, Item.ParentItemID, new ListItem { Fields = Source.Fields })), "Error writing list item");
        }

        private SiteListItemItem ToItem(string ListID, ListItem Item)
        {
            object Title = null;
            Item.Fields?.AdditionalData?.TryGetValue("Title", out Title);
            return new SiteListItemItem(UserEmailID, Item)
            {
                ItemID = Item.Id,
                ItemName = Title?.ToString() ?? Item.Id,
                ParentItemID = ListID,
                ItemDateTime = ToUtc(Item.LastModifiedDateTime ?? Item.CreatedDateTime),
            };
        }
    }
}
