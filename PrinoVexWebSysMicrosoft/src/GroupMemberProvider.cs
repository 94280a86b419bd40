using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The members of a group: the group ParentID names, else the provider's resource.
    /// </summary>
    public class GroupMemberProvider : MicrosoftBaseProvider<GroupMemberItem>, IGroupMemberProvider<GroupMemberItem>
    {
        public override GroupMemberItem Read(ProviderSelect ProviderSelect)
        {
            string GroupID = ResourceOr(ProviderSelect.ParentID);
            return Invoke(Client => Client.ListGroupMembers(GroupID, int.MaxValue, null).Where(u => u.Id == ProviderSelect.ItemID).Select(u => ToMemberItem(GroupID, u)).FirstOrDefault(), "Error reading group member")
                ?? throw new ProviderException("Error reading group member", new Error(ErrorCode.PROVIDER_ERROR_READING_ITEM, new InvalidArguementException($"'{ProviderSelect.ItemID}' is not a member of '{GroupID}'")));
        }

        public override IPageIterator<GroupMemberItem> Read(ProviderQuery ProviderQuery)
        {
            string GroupID = ResourceOr(ProviderQuery.ParentID);
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<User> Page = Invoke(Client => Client.ListGroupMembers(GroupID, Top, SkipToken), "Error getting group member page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(u => ToMemberItem(GroupID, u)).ToList();
            });
        }

        /// <summary>
        /// Adds the user of the item's address to the group ParentItemID (else the resource).
        /// </summary>
        public override GroupMemberItem Write(GroupMemberItem Item)
        {
            string GroupID = ResourceOr(Item.ParentItemID);
            return Invoke(Client =>
            {
                Client.AddGroupMember(GroupID, Item.UserEmailID);
                return ToMemberItem(GroupID, Client.GetUser(Item.UserEmailID));
            }, "Error writing group member");
        }

        private static GroupMemberItem ToMemberItem(string GroupID, User User)
        {
            return new GroupMemberItem(User.Mail ?? User.UserPrincipalName, User)
            {
                ItemID = User.Id,
                ItemName = User.DisplayName,
                ParentItemID = GroupID,
            };
        }
    }
}
