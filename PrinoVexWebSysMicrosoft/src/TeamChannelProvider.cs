using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The channels of a team (the team ParentID names, else the provider's resource), each with
    /// the folder of its files in the team's drive.
    /// </summary>
    public class TeamChannelProvider : MicrosoftBaseProvider<TeamChannelItem>, ITeamChannelProvider<TeamChannelItem>
    {
        public override TeamChannelItem Read(ProviderSelect ProviderSelect)
        {
            string TeamID = ResourceOr(ProviderSelect.ParentID);
            return Invoke(Client => ToChannelItem(Client, TeamID, Client.GetChannel(TeamID, ProviderSelect.ItemID)), "Error reading team channel");
        }

        public override IPageIterator<TeamChannelItem> Read(ProviderQuery ProviderQuery)
        {
            string TeamID = ResourceOr(ProviderQuery.ParentID);
            return Pages(ProviderQuery, () => Invoke(Client => Client.ListChannels(TeamID).Select(c => ToChannelItem(Client, TeamID, c)).ToList(), "Error getting team channel page data"));
        }

        /// <summary>
        /// Makes the channel in the team ParentItemID (else the resource); one of that name
        /// already there, as the General channel of a new team, is taken.
        /// </summary>
        public override TeamChannelItem Write(TeamChannelItem Item)
        {
            string TeamID = ResourceOr(Item.ParentItemID);
            Channel Source = Item.Item as Channel ?? new Channel();
            string Name = Item.ItemName ?? Source.DisplayName;
            return Invoke(Client =>
            {
                Channel Channel;
                try
                {
                    Channel = Client.CreateChannel(TeamID, new Channel
                    {
                        DisplayName = Name,
                        Description = Source.Description,
                        MembershipType = Item.IsPrivateChannel ? ChannelMembershipType.Private : Source.MembershipType ?? ChannelMembershipType.Standard,
                    });
                }
                catch (ServiceException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Conflict)
                {
                    Channel = Client.ListChannels(TeamID).First(c => string.Equals(c.DisplayName, Name, StringComparison.OrdinalIgnoreCase));
                }
                return ToChannelItem(Client, TeamID, Channel);
            }, "Error writing team channel");
        }

        private TeamChannelItem ToChannelItem(GraphServiceClient Client, string TeamID, Channel Channel)
        {
            DriveItem Files = Client.GetChannelFilesFolder(TeamID, Channel.Id);
            return new TeamChannelItem(UserEmailID, Channel)
            {
                ItemID = Channel.Id,
                ItemName = Channel.DisplayName,
                ParentItemID = TeamID,
                ItemDateTime = ToUtc(Channel.CreatedDateTime),
                IsPrivateChannel = Channel.MembershipType == ChannelMembershipType.Private,
                DriveID = Files.ParentReference?.DriveId,
                ChannelFolderID = Files.Id,
                FilesTabUrl = Files.WebUrl,
            };
        }
    }
}
