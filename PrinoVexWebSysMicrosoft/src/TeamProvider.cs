using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The tenant's teams. A team is made in migration mode, so that its channels take messages
    /// with their first dates, until CompleteMigrationMode ends it.
    /// </summary>
    public class TeamProvider : MicrosoftBaseProvider<TeamItem>, ITeamProvider<TeamItem>
    {
        public override TeamItem Read(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToTeamItem(Client.GetGroup(ProviderSelect.ItemID), Client.GetTeam(ProviderSelect.ItemID)), "Error reading team");
        }

        public override IPageIterator<TeamItem> Read(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                var Page = Invoke(Client =>
                {
                    CollectionPage<Group> Groups = Client.ListGroups(Top, SkipToken, true);
                    return new { Groups.NextPageToken, Items = Groups.Select(Group => ToTeamItem(Group, Client.GetTeam(Group.Id))).ToList() };
                }, "Error getting team page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Items;
            });
        }

        public override TeamItem Write(TeamItem Item)
        {
            Team Source = Item.Item as Team ?? new Team();
            Team Destination = new Team
            {
                DisplayName = Item.ItemName ?? Source.DisplayName,
                Description = Source.Description,
                TeamCreationMode = "migration",
            };
            return Invoke(Client =>
            {
                Team Team = Client.CreateTeam(Destination);
                return ToTeamItem(Client.GetGroup(Team.Id), Team);
            }, "Error writing team");
        }

        public bool CompleteMigrationMode(TeamItem TeamItem)
        {
            Invoke(Client => Client.CompleteMigration(TeamItem.ItemID), "Error completing team migration");
            return true;
        }

        private static TeamItem ToTeamItem(Group Group, Team Team)
        {
            return new TeamItem(Group.Mail ?? Group.Id, Team)
            {
                ItemID = Team.Id,
                ItemName = Team.DisplayName,
            };
        }
    }
}
