using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DriveFile = Google.Apis.Drive.v3.Data.File;
using PeopleData = Google.Apis.PeopleService.v1.Data;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Google Workspace to Google Workspace: labels, calendars, contact groups and Drive folders
    /// are made anew by name (system labels keep their id); messages keep their MIME with their
    /// labels mapped, people their contact groups, events their attendees at destination
    /// addresses, Drive files their folder.
    /// </summary>
    public class GoogleToGoogle : ProviderToGoogle
    {
        /// <summary>
        /// The destination of a source folder ID; "root" for the Drive root.
        /// </summary>
        private string GetDestinationID(string SourceID, ConverterParam ConverterParam)
        {
            string DestinationID = GetFolder(SourceID, ConverterParam)?.DestinationID;
            return DestinationID == "ROOT" ? "root" : DestinationID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            try
            {
                string ParentID = GetDestinationID(SourceFolderItem.ParentItemID, ConverterParam);
                object DestinationFolder;
                switch (ConverterParam.WorkLoadType)
                {
                    case WorkLoadType.Calendar:
                        CalendarListEntry Calendar = SourceFolderItem.Item as CalendarListEntry;
                        DestinationFolder = new CalendarListEntry { Summary = SourceFolderItem.ItemName, Primary = Calendar?.Primary, Id = Calendar?.Primary == true ? ConverterParam.DestinationEmailID : null };
                        break;
                    case WorkLoadType.Contact:
                        DestinationFolder = new PeopleData.ContactGroup { Name = SourceFolderItem.ItemName };
                        break;
                    case WorkLoadType.Document:
                        DestinationFolder = new DriveFile { Name = SourceFolderItem.ItemName, MimeType = "application/vnd.google-apps.folder", Parents = ParentID == null ? null : new List<string> { ParentID } };
                        break;
                    default:
                        Label Label = SourceFolderItem.Item as Label;
                        DestinationFolder = new Label { Name = Label?.Name ?? SourceFolderItem.ItemName, Type = Label?.Type ?? "user", Id = Label?.Type == "system" ? Label.Id : null };
                        break;
                }
                return new FolderItem(ConverterParam.DestinationEmailID, DestinationFolder)
                {
                    ItemID = SourceFolderItem.ItemID,
                    ItemName = SourceFolderItem.ItemName,
                    FolderType = SourceFolderItem.FolderType,
                    IsRootFolder = SourceFolderItem.IsRootFolder,
                    Path = SourceFolderItem.Path,
                    ItemDateTime = SourceFolderItem.ItemDateTime,
                    ParentItemID = ParentID,
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ERROR_FOLDER_NOT_CONVERTED, ex));
            }
        }

        /// <summary>
        /// The message's MIME under the destinations of its labels; labels that are no folder
        /// (UNREAD, STARRED, IMPORTANT...) stay as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            Message Message = (Message)SourceEmailItem.Item;
            IEnumerable<string> Labels = (Message.LabelIds ?? new List<string> { SourceEmailItem.ParentItemID }).Where(l => l != null);
            return new EmailItem(ConverterParam.DestinationEmailID, new Message
            {
                Raw = Message.Raw,
                LabelIds = Labels.Select(l => GetDestinationID(l, ConverterParam) ?? l).Distinct().ToList(),
            })
            {
                ItemID = SourceEmailItem.ItemID,
                ItemName = SourceEmailItem.ItemName,
                ParentItemID = GetDestinationID(SourceEmailItem.ParentItemID, ConverterParam),
                ThreadID = SourceEmailItem.ThreadID,
                IsRead = SourceEmailItem.IsRead,
                SizeEstimate = SourceEmailItem.SizeEstimate,
                ItemDateTime = SourceEmailItem.ItemDateTime,
            };
        }

        /// <summary>
        /// The person (without its source resource name) in the destinations of its groups.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            PeopleData.Person Person = (PeopleData.Person)SourceContactItem.Item;
            Person.ResourceName = null;
            foreach (PeopleData.Membership Membership in (Person.Memberships ?? new List<PeopleData.Membership>()).Where(m => m.ContactGroupMembership != null))
                Membership.ContactGroupMembership.ContactGroupResourceName = GetDestinationID(Membership.ContactGroupMembership.ContactGroupResourceName, ConverterParam);
            return new ContactItem(ConverterParam.DestinationEmailID, Person)
            {
                ItemID = SourceContactItem.ItemID,
                ItemName = SourceContactItem.ItemName,
                ParentItemID = GetDestinationID(SourceContactItem.ParentItemID, ConverterParam),
                Photobytes = SourceContactItem.Photobytes,
                ItemDateTime = SourceContactItem.ItemDateTime,
            };
        }

        /// <summary>
        /// The event (without its source id) with its organizer and attendees at their
        /// destination addresses, in the destination of its calendar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            Event Event = (Event)SourceCalendarItem.Item;
            bool UseGroupMapping = ConverterParam.ModuleSettings?.Calendar.UseGroupMapping ?? true;
            Event.Id = null;
            foreach (EventAttendee Attendee in Event.Attendees ?? new List<EventAttendee>())
                Attendee.Email = GetMappingResourceEmail(Attendee.Email, UseGroupMapping) ?? Attendee.Email;
            if (Event.Organizer != null)
                Event.Organizer.Email = GetMappingResourceEmail(Event.Organizer.Email, UseGroupMapping) ?? Event.Organizer.Email;
            return new CalendarItem(ConverterParam.DestinationEmailID, Event)
            {
                ItemID = SourceCalendarItem.ItemID,
                ItemName = SourceCalendarItem.ItemName,
                ParentItemID = GetDestinationID(SourceCalendarItem.ParentItemID, ConverterParam),
                TimeZone = SourceCalendarItem.TimeZone,
                HasAttachments = SourceCalendarItem.HasAttachments,
                Attachments = SourceCalendarItem.Attachments,
                ItemDateTime = SourceCalendarItem.ItemDateTime,
            };
        }

        /// <summary>
        /// A Drive file of the source's name, type and times in the destination of its folder (My
        /// Drive when that is unknown).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            DriveFile Source = SourceDocumentItem.Item as DriveFile;
            DriveFile File = new DriveFile
            {
                Name = Source?.Name ?? SourceDocumentItem.ItemName,
                MimeType = Source?.MimeType ?? SourceDocumentItem.MimeType,
                Description = Source?.Description,
                CreatedTime = Source?.CreatedTime,
                ModifiedTime = Source?.ModifiedTime,
                Parents = new List<string> { GetDestinationID(SourceDocumentItem.ParentItemID, ConverterParam) ?? "root" },
            };
            return new DocumentItem(ConverterParam.DestinationEmailID, File)
            {
                ItemID = SourceDocumentItem.ItemID,
                ItemName = File.Name,
                Name = File.Name,
                ParentItemID = File.Parents[0],
                MimeType = File.MimeType,
                FileData = SourceDocumentItem.FileData,
                FileSize = SourceDocumentItem.FileSize,
                SizeEstimate = SourceDocumentItem.SizeEstimate,
                IsPartialData = SourceDocumentItem.IsPartialData,
                ItemDateTime = SourceDocumentItem.ItemDateTime,
                ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime,
            };
        }
    }
}
