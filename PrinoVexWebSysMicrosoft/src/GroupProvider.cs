using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The tenant's groups: read, listed a page at a time, and made.
    /// </summary>
    public class GroupProvider : MicrosoftBaseProvider<GroupItem>, IGroupProvider<GroupItem>
    {
        /// <summary>
        /// By id or mail address.
        /// </summary>
        public override GroupItem Read(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToGroupItem(Client.GetGroup(ProviderSelect.ItemID)), "Error reading group");
        }

        public override IPageIterator<GroupItem> Read(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<Group> Page = Invoke(Client => Client.ListGroups(Top, SkipToken), "Error getting group page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(ToGroupItem).ToList();
            });
        }

        /// <summary>
        /// Makes a group named by the item, of the kind of the source group it carries.
        /// </summary>
        public override GroupItem Write(GroupItem Item)
        {
            Group Source = Item.Item as Group ?? new Group();
            Group Destination = new Group
            {
                DisplayName = Item.ItemName ?? Source.DisplayName,
                Description = Source.Description,
                Mail = Item.UserEmailID,
                MailNickname = Source.MailNickname ?? Item.UserEmailID?.Split('@')[0],
                MailEnabled = Source.MailEnabled,
                SecurityEnabled = Source.SecurityEnabled,
                GroupTypes = Source.GroupTypes,
                Visibility = Source.Visibility,
            };
            return Invoke(Client => ToGroupItem(Client.CreateGroup(Destination)), "Error writing group");
        }

        private static GroupItem ToGroupItem(Group Group)
        {
            return new GroupItem(Group.Mail ?? Group.Id, Group)
            {
                ItemID = Group.Id,
                ItemName = Group.DisplayName,
                IsTeamGroup = Group.ResourceProvisioningOptions?.Contains("Team") == true,
            };
        }
    }
}
