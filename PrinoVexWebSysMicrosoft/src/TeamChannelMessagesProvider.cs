using Microsoft.Graph;
using PrinoVex.Web.Common;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The messages of a team's channel, replies with them. The channel is ParentIDPath's
    /// [team, channel] (or ParentID, in the provider's resource). A message's ParentItemID is the
    /// message it answers, else its channel.
    /// </summary>
    public class TeamChannelMessagesProvider : MicrosoftBaseProvider<TeamChannelMessagesItem>, ITeamChannelMessagesProvider<TeamChannelMessagesItem>
    {
        public override TeamChannelMessagesItem Read(ProviderSelect ProviderSelect)
        {
            string TeamID = ResourceOr(ProviderSelect.ParentIDPath?.ElementAtOrDefault(0));
            string ChannelID = ProviderSelect.ParentIDPath?.ElementAtOrDefault(1) ?? ProviderSelect.ParentID;
            return Invoke(Client => ToMessageItem(Client.GetChannelMessage(TeamID, ChannelID, ProviderSelect.ItemID)), "Error reading channel message");
        }

        public override IPageIterator<TeamChannelMessagesItem> Read(ProviderQuery ProviderQuery)
        {
            string TeamID = ResourceOr(ProviderQuery.ParentIDPath?.ElementAtOrDefault(0));
            string ChannelID = ProviderQuery.ParentIDPath?.ElementAtOrDefault(1) ?? ProviderQuery.ParentID;
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<ChatMessage> Page = Invoke(Client => Client.ListChannelMessages(TeamID, ChannelID, Top, SkipToken), "Error getting channel message page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(ToMessageItem).ToList();
            });
        }

        /// <summary>
        /// Posts the message to the item's TeamID and ChannelID; a reply answers ParentItemID.
        /// </summary>
        public override TeamChannelMessagesItem Write(TeamChannelMessagesItem Item)
        {
            ChatMessage Source = Item.Item as ChatMessage ?? new ChatMessage();
            string TeamID = ResourceOr(Item.TeamID);
            string ChannelID = Item.ChannelID ?? (Item.IsReplyMessage ? null : Item.ParentItemID);
            ChatMessage Message = new ChatMessage
            {
                Subject = Item.Subject ?? Source.Subject,
                Body = new ItemBody { Content = Item.BodyContent ?? Source.Body?.Content, ContentType = Source.Body?.ContentType ?? BodyType.Html },
                CreatedDateTime = Source.CreatedDateTime ?? (Item.CreationTime.HasValue ? new System.DateTimeOffset(Item.CreationTime.Value.ToUniversalTime()) : (System.DateTimeOffset?)null),
                From = Source.From,
                Attachments = Source.Attachments,
                ReplyToId = Item.IsReplyMessage ? Item.ParentItemID : null,
            };
            return Invoke(Client => ToMessageItem(Client.CreateChannelMessage(TeamID, ChannelID, Message)), "Error writing channel message");
        }

        private TeamChannelMessagesItem ToMessageItem(ChatMessage Message)
        {
            return new TeamChannelMessagesItem(UserEmailID, Message)
            {
                ItemID = Message.Id,
                MessageID = Message.Id,
                ItemName = Message.Subject ?? Message.Id,
                ParentItemID = Message.ReplyToId ?? Message.ChannelIdentity?.ChannelId,
                Subject = Message.Subject,
                BodyContent = Message.Body?.Content,
                CreationTime = Message.CreatedDateTime?.UtcDateTime,
                ItemDateTime = ToUtc(Message.CreatedDateTime),
                IsReplyMessage = Message.ReplyToId != null,
                IsItemDeleted = Message.DeletedDateTime != null,
                TeamID = Message.ChannelIdentity?.TeamId,
                ChannelID = Message.ChannelIdentity?.ChannelId,
                Attachments = (Message.Attachments ?? Enumerable.Empty<ChatMessageAttachment>())
                    .Select(a => new TeamChannelMessageAttachment { AttachmentId = a.Id, ContentReference = a.ContentUrl }).ToList(),
            };
        }
    }
}
