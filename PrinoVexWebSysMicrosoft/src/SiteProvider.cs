using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The tenant's SharePoint sites; SiteId is the site's name in its address.
    /// </summary>
    public class SiteProvider : MicrosoftBaseProvider<SiteItem>, ISiteProvider<SiteItem>
    {
        public override SiteItem Read(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToSiteItem(Client.GetSite(ProviderSelect.ItemID)), "Error reading site");
        }

        public override IPageIterator<SiteItem> Read(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<Site> Page = Invoke(Client => Client.ListSites(Top, SkipToken), "Error getting site page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(ToSiteItem).ToList();
            });
        }

        public override SiteItem Write(SiteItem Item)
        {
            Site Source = Item.Item as Site ?? new Site();
            Site Destination = new Site
            {
                Name = Item.SiteId ?? Source.Name,
                DisplayName = Item.ItemName ?? Source.DisplayName,
                Description = Source.Description,
            };
            return Invoke(Client => ToSiteItem(Client.CreateSite(Destination)), "Error writing site");
        }

        private SiteItem ToSiteItem(Site Site)
        {
            return new SiteItem(UserEmailID, Site)
            {
                ItemID = Site.Id,
                ItemName = Site.DisplayName,
                SiteId = Site.Name,
                WebUrl = Site.WebUrl,
                ItemDateTime = ToUtc(Site.LastModifiedDateTime ?? Site.CreatedDateTime),
            };
        }
    }
}
