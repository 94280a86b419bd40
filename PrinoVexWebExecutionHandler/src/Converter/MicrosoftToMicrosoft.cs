using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Microsoft 365 to Microsoft 365 (also the archive to archive route, and the base of the
    /// converters whose source items are shaped as a Microsoft 365 mailbox's). Items keep their
    /// object (mail as an EWS EmailMessage with its MIME, Graph contacts, events, drive items,
    /// tasks, categories and team objects) and get the destination's parent; addresses of
    /// attendees and members are mapped to the destination's.
    /// </summary>
    public class MicrosoftToMicrosoft : BaseConverter
    {
        /// <summary>
        /// The destination ID of a source parent: its folder, else the destination's ROOT folder,
        /// else "ROOT".
        /// </summary>
        protected string GetDestinationParentID(string SourceParentID, ConverterParam ConverterParam)
        {
            return (GetFolder(SourceParentID, ConverterParam) ?? GetFolder("ROOT", ConverterParam))?.DestinationID ?? "ROOT";
        }

        /// <summary>
        /// The destination address of a source address, else the address itself.
        /// </summary>
        protected string GetMappedAddress(string SourceAddress, bool UseGroupMapping)
        {
            return GetMappingResourceEmail(SourceAddress, UseGroupMapping) ?? SourceAddress;
        }

        /// <summary>
        /// Puts the organizer and attendees of the event at their destination addresses.
        /// </summary>
        protected void MapAddresses(Event Event, ConverterParam ConverterParam)
        {
            bool UseGroupMapping = ConverterParam.ModuleSettings?.Calendar.UseGroupMapping ?? true;
            foreach (Recipient Recipient in (Event?.Attendees ?? Enumerable.Empty<Recipient>()).Append(Event?.Organizer).Where(r => r?.EmailAddress != null))
                Recipient.EmailAddress.Address = GetMappedAddress(Recipient.EmailAddress.Address, UseGroupMapping);
        }

        /// <summary>
        /// A mail folder, contact folder, calendar or drive folder (by the workload) of the source
        /// name under the destination of the source parent; a folder whose destination path would
        /// pass MaxPathLength goes under ROOT.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            try
            {
                Folder ParentFolder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                if (ParentFolder != null && (HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + SourceFolderItem.ItemName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength)
                    ParentFolder = null;
                object DestinationFolder;
                switch (ConverterParam.WorkLoadType)
                {
                    case WorkLoadType.Contact:
                        DestinationFolder = new ContactFolder { DisplayName = SourceFolderItem.ItemName };
                        break;
                    case WorkLoadType.Calendar:
                        DestinationFolder = new Calendar { Name = SourceFolderItem.ItemName };
                        break;
                    case WorkLoadType.Document:
                        DestinationFolder = new DriveItem { Name = SourceFolderItem.ItemName, Folder = new Microsoft.Graph.Folder() };
                        break;
                    default:
                        DestinationFolder = new MailFolder { DisplayName = SourceFolderItem.ItemName };
                        break;
                }
                return new FolderItem(ConverterParam.DestinationEmailID, DestinationFolder)
                {
                    ItemID = SourceFolderItem.ItemID,
                    ItemName = SourceFolderItem.ItemName,
                    FolderType = SourceFolderItem.FolderType,
                    Path = SourceFolderItem.Path,
                    ItemDateTime = SourceFolderItem.ItemDateTime,
                    ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime,
                    ParentItemID = ParentFolder?.DestinationID ?? GetDestinationParentID("ROOT", ConverterParam),
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ConvertFolderError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            return new EmailItem(ConverterParam.DestinationEmailID, SourceEmailItem.Item)
            {
                ItemID = SourceEmailItem.ItemID,
                ItemName = SourceEmailItem.ItemName,
                ParentItemID = GetDestinationParentID(SourceEmailItem.ParentItemID, ConverterParam),
                Path = SourceEmailItem.Path,
                Raw = SourceEmailItem.Raw,
                ThreadID = SourceEmailItem.ThreadID,
                IsRead = SourceEmailItem.IsRead,
                IsDraft = SourceEmailItem.IsDraft,
                HasAttachments = SourceEmailItem.HasAttachments,
                Attachments = SourceEmailItem.Attachments,
                SizeEstimate = SourceEmailItem.SizeEstimate,
                ItemDateTime = SourceEmailItem.ItemDateTime,
                ItemCreatedDateTime = SourceEmailItem.ItemCreatedDateTime,
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            return new DocumentItem(ConverterParam.DestinationEmailID, SourceDocumentItem.Item)
            {
                ItemID = SourceDocumentItem.ItemID,
                ItemName = SourceDocumentItem.ItemName,
                Name = SourceDocumentItem.Name,
                ParentItemID = GetDestinationParentID(SourceDocumentItem.ParentItemID, ConverterParam),
                Path = SourceDocumentItem.Path,
                MimeType = SourceDocumentItem.MimeType,
                FileData = SourceDocumentItem.FileData,
                FileSize = SourceDocumentItem.FileSize,
                SizeEstimate = SourceDocumentItem.SizeEstimate,
                IsPartialData = SourceDocumentItem.IsPartialData,
                CreationTime = SourceDocumentItem.CreationTime,
                LastModificationTime = SourceDocumentItem.LastModificationTime,
                ItemDateTime = SourceDocumentItem.ItemDateTime,
                ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime,
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            return new ContactItem(ConverterParam.DestinationEmailID, SourceContactItem.Item)
            {
                ItemID = SourceContactItem.ItemID,
                ItemName = SourceContactItem.ItemName,
                ParentItemID = GetDestinationParentID(SourceContactItem.ParentItemID, ConverterParam),
                Path = SourceContactItem.Path,
                Photobytes = SourceContactItem.Photobytes,
                ItemDateTime = SourceContactItem.ItemDateTime,
            };
        }

        /// <summary>
        /// The event with its organizer and attendees at their destination addresses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            try
            {
                MapAddresses(SourceCalendarItem.Item as Event, ConverterParam);
                return new CalendarItem(ConverterParam.DestinationEmailID, SourceCalendarItem.Item)
                {
                    ItemID = SourceCalendarItem.ItemID,
                    ItemName = SourceCalendarItem.ItemName,
                    ParentItemID = GetDestinationParentID(SourceCalendarItem.ParentItemID, ConverterParam),
                    Path = SourceCalendarItem.Path,
                    TimeZone = SourceCalendarItem.TimeZone,
                    HasAttachments = SourceCalendarItem.HasAttachments,
                    Attachments = SourceCalendarItem.Attachments,
                    ItemDateTime = SourceCalendarItem.ItemDateTime,
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new Error(ErrorCode.Converter_Item_Conversion_Error, ex));
            }
        }

        public override TaskItem Convert(TaskItem SourceTaskItem, ConverterParam ConverterParam)
        {
            return new TaskItem(ConverterParam.DestinationEmailID, SourceTaskItem.Item)
            {
                ItemID = SourceTaskItem.ItemID,
                ItemName = SourceTaskItem.ItemName,
                ParentItemID = GetDestinationParentID(SourceTaskItem.ParentItemID, ConverterParam),
                ItemDateTime = SourceTaskItem.ItemDateTime,
            };
        }

        public override CategoryItem Convert(CategoryItem SourceCategoryItem, ConverterParam ConverterParam)
        {
            return new CategoryItem(ConverterParam.DestinationEmailID, SourceCategoryItem.Item)
            {
                ItemID = SourceCategoryItem.ItemID,
                ItemName = SourceCategoryItem.ItemName,
            };
        }

        /// <summary>
        /// A user, group or team to make on the destination: the source's object and names under
        /// the destination address (a team's address is the one its group gets there; its name, the
        /// destination name its mapping gives).
        /// </summary>
        public override UserItem Convert(UserItem SourceUserItem, ConverterParam ConverterParam)
        {
            return new UserItem(ConverterParam.DestinationEmailID, SourceUserItem.Item)
            {
                ItemName = SourceUserItem.ItemName,
                FirstName = SourceUserItem.FirstName,
                LastName = SourceUserItem.LastName,
                Password = SourceUserItem.Password,
            };
        }

        public override GroupItem Convert(GroupItem SourceGroupItem, ConverterParam ConverterParam)
        {
            return new GroupItem(ConverterParam.DestinationEmailID, SourceGroupItem.Item) { ItemName = SourceGroupItem.ItemName, IsTeamGroup = SourceGroupItem.IsTeamGroup };
        }

        public override TeamItem Convert(TeamItem SourceTeamItem, ConverterParam ConverterParam)
        {
            return new TeamItem(ConverterParam.DestinationEmailID, SourceTeamItem.Item) { ItemName = GetTeamByInternalID(SourceTeamItem.ItemID)?.DestinationName ?? SourceTeamItem.ItemName };
        }

        /// <summary>
        /// The member at its destination address, for the destination group (ParentItemID null:
        /// the resource the handler writes to).
        /// </summary>
        public override GroupMemberItem Convert(GroupMemberItem SourceMemberItem, ConverterParam ConverterParam)
        {
            return new GroupMemberItem(GetMappedAddress(SourceMemberItem.UserEmailID, false), SourceMemberItem.Item)
            {
                ItemID = SourceMemberItem.ItemID,
                ItemName = SourceMemberItem.ItemName,
            };
        }

        public override TeamMemberItem Convert(TeamMemberItem SourceMemberItem, ConverterParam ConverterParam)
        {
            TeamMemberItem DestinationMemberItem = new TeamMemberItem(GetMappedAddress(SourceMemberItem.UserEmailID, false), SourceMemberItem.Item)
            {
                ItemID = SourceMemberItem.ItemID,
                ItemName = SourceMemberItem.ItemName,
            };
            DestinationMemberItem.Properties.GroupName = SourceMemberItem.Properties?.GroupName;
            DestinationMemberItem.Properties.OemEmailAddress = DestinationMemberItem.UserEmailID;
            return DestinationMemberItem;
        }

        public override TeamChannelItem Convert(TeamChannelItem SourceChannelItem, ConverterParam ConverterParam)
        {
            return new TeamChannelItem(ConverterParam.DestinationEmailID, SourceChannelItem.Item)
            {
                ItemID = SourceChannelItem.ItemID,
                ItemName = SourceChannelItem.ItemName,
                IsPrivateChannel = SourceChannelItem.IsPrivateChannel,
            };
        }

        /// <summary>
        /// The message for the destination channel that the folder map gives for its channel (a
        /// reply for the destination of its parent message).
        /// </summary>
        public override TeamChannelMessagesItem Convert(TeamChannelMessagesItem SourceMessageItem, ConverterParam ConverterParam)
        {
            return new TeamChannelMessagesItem(ConverterParam.DestinationEmailID, SourceMessageItem.Item)
            {
                ItemID = SourceMessageItem.ItemID,
                ItemName = SourceMessageItem.ItemName,
                ParentItemID = GetFolder(SourceMessageItem.ParentItemID, ConverterParam)?.DestinationID ?? SourceMessageItem.ParentItemID,
                ChannelID = GetFolder(SourceMessageItem.ChannelID, ConverterParam)?.DestinationID,
                Subject = SourceMessageItem.Subject,
                BodyContent = SourceMessageItem.BodyContent,
                CreationTime = SourceMessageItem.CreationTime,
                IsReplyMessage = SourceMessageItem.IsReplyMessage,
                Attachments = SourceMessageItem.Attachments,
            };
        }

        public override SiteListItem Convert(SiteListItem SourceListItem, ConverterParam ConverterParam)
        {
            return new SiteListItem(ConverterParam.DestinationEmailID, SourceListItem.Item)
            {
                ItemID = SourceListItem.ItemID,
                ItemName = SourceListItem.ItemName,
                Columns = SourceListItem.Columns,
            };
        }

        public override SiteListItemItem Convert(SiteListItemItem SourceListItemItem, ConverterParam ConverterParam)
        {
            return new SiteListItemItem(ConverterParam.DestinationEmailID, SourceListItemItem.Item)
            {
                ItemID = SourceListItemItem.ItemID,
                ItemName = SourceListItemItem.ItemName,
                ParentItemID = GetFolder(SourceListItemItem.ParentItemID, ConverterParam)?.DestinationID ?? SourceListItemItem.ParentItemID,
            };
        }
    }
}
