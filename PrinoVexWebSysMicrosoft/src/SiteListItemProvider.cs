using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The lists and document libraries of a site (the site ParentID names, else the provider's
    /// resource). A query's Filter value, when given, keeps the lists of that template
    /// ("genericList", "documentLibrary"). A library's DriveID names its drive.
    /// </summary>
    public class SiteListItemProvider : MicrosoftBaseProvider<SiteListItem>, ISiteListItemProvider<SiteListItem>
    {
        public override SiteListItem Read(ProviderSelect ProviderSelect)
        {
            string SiteID = ResourceOr(ProviderSelect.ParentID);
            return Invoke(Client => ToListItem(SiteID, Client.GetList(SiteID, ProviderSelect.ItemID)), "Error reading site list");
        }

        public override IPageIterator<SiteListItem> Read(ProviderQuery ProviderQuery)
        {
            string SiteID = ResourceOr(ProviderQuery.ParentID);
            string Template = ProviderQuery.Filter?.Value;
            return Pages(ProviderQuery, () => Invoke(Client => Client.ListLists(SiteID)
                .Where(l => string.IsNullOrEmpty(Template) || string.Equals(l.ListInfo?.Template, Template, StringComparison.OrdinalIgnoreCase))
                .Select(l => ToListItem(SiteID, l)).ToList(), "Error getting site list page data"));
        }

        /// <summary>
        /// Makes the list in the site ParentItemID (else the resource), of the source list's
        /// template; one of that name already there is taken.
        /// </summary>
        public override SiteListItem Write(SiteListItem Item)
        {
            string SiteID = ResourceOr(Item.ParentItemID);
            List Source = Item.Item as List ?? new List();
            string Name = Item.ItemName ?? Source.DisplayName;
            return Invoke(Client =>
            {
                List List;
                try
                {
                    List = Client.CreateList(SiteID, new List { DisplayName = Name, Description = Source.Description, ListInfo = new ListInfo { Template = Source.ListInfo?.Template ?? "genericList" } });
                }
                catch (ServiceException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Conflict)
                {
                    List = Client.ListLists(SiteID).First(l => string.Equals(l.DisplayName, Name, StringComparison.OrdinalIgnoreCase));
                }
                return ToListItem(SiteID, List);
            }, "Error writing site list");
        }

        private SiteListItem ToListItem(string SiteID, List List)
        {
            return new SiteListItem(UserEmailID, List)
            {
                ItemID = List.Id,
                ItemName = List.DisplayName,
                ParentItemID = SiteID,
                ItemDateTime = ToUtc(List.LastModifiedDateTime ?? List.CreatedDateTime),
                DriveID = List.ListInfo?.Template == "documentLibrary" ? "sites/" + SiteID + "/lists/" + List.Id : null,
            };
        }
    }
}
