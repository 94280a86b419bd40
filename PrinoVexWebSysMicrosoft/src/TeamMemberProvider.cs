using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The members of a team: the team ParentID names, else the provider's resource.
    /// </summary>
    public class TeamMemberProvider : MicrosoftBaseProvider<TeamMemberItem>, ITeamMemberProvider<TeamMemberItem>
    {
        public override IPageIterator<TeamMemberItem> Read(ProviderQuery ProviderQuery)
        {
            string TeamID = ResourceOr(ProviderQuery.ParentID);
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                var Page = Invoke(Client =>
                {
                    string TeamName = Client.GetTeam(TeamID).DisplayName;
                    CollectionPage<AadUserConversationMember> Members = Client.ListTeamMembers(TeamID, Top, SkipToken);
                    return new { Members.NextPageToken, Items = Members.Select(m => ToMemberItem(TeamID, TeamName, m)).ToList() };
                }, "Error getting team member page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Items;
            });
        }

        /// <summary>
        /// Adds the user of the item's address to the team ParentItemID (else the resource).
        /// </summary>
        public override TeamMemberItem Write(TeamMemberItem Item)
        {
            string TeamID = ResourceOr(Item.ParentItemID);
            string Email = Item.Properties?.OemEmailAddress ?? Item.UserEmailID;
            return Invoke(Client => ToMemberItem(TeamID, Client.GetTeam(TeamID).DisplayName,
                Client.AddTeamMember(TeamID, new AadUserConversationMember { Email = Email })), "Error writing team member");
        }

        private static TeamMemberItem ToMemberItem(string TeamID, string TeamName, AadUserConversationMember Member)
        {
            return new TeamMemberItem(Member.Email, Member)
            {
                ItemID = Member.UserId,
                ItemName = Member.DisplayName,
                ParentItemID = TeamID,
                Properties = new TeamMemberProperties { GroupName = TeamName, OemEmailAddress = Member.Email },
            };
        }
    }
}
