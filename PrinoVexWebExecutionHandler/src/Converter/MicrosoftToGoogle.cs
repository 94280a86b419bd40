using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DriveFile = Google.Apis.Drive.v3.Data.File;
using Event = Microsoft.Graph.Event;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;
using PeopleData = Google.Apis.PeopleService.v1.Data;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Microsoft 365 to Google Workspace, and the base of PSTToGoogle: folders become Gmail
    /// labels, calendars, contact groups or Drive folders (by the workload), drive items Drive
    /// files. A Microsoft 365 mailbox hands on its mail, contacts and events shaped as a PST's
    /// (EWS message with its MIME, Graph contact and event), so this route converts those as
    /// PSTToGoogle does.
    /// </summary>
    public class MicrosoftToGoogle : ProviderToGoogle
    {
        private static readonly string[] RuleDays = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        /// <summary>
        /// The PSTToGoogle this route converts mail, contacts and events with.
        /// </summary>
        private PSTToGoogle ShapedAsPST;

        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            return Sharing(ref ShapedAsPST).Convert(SourceEmailItem, ConverterParam);
        }

        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            return Sharing(ref ShapedAsPST).Convert(SourceContactItem, ConverterParam);
        }

        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            return Sharing(ref ShapedAsPST).Convert(SourceCalendarItem, ConverterParam);
        }

        /// <summary>
        /// A label named by its path ("Parent/Child"; top level, with a null ParentItemID, when
        /// the path would pass MaxPathLength), a calendar, a contact group or a Drive folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            try
            {
                Folder ParentFolder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                string ParentPath = ParentFolder == null ? null : HandlerHelper.GetFolderDestinationPath(ParentFolder) ?? ParentFolder.DestinationName;
                if (ParentPath != null && (ParentPath + "/" + SourceFolderItem.ItemName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength)
                    ParentFolder = null;
                object DestinationFolder;
                switch (ConverterParam.WorkLoadType)
                {
                    case WorkLoadType.Calendar:
                        DestinationFolder = new CalendarListEntry { Summary = SourceFolderItem.ItemName };
                        break;
                    case WorkLoadType.Contact:
                        DestinationFolder = new PeopleData.ContactGroup { Name = SourceFolderItem.ItemName };
                        break;
                    case WorkLoadType.Document:
                        string DriveParent = ParentFolder?.DestinationID;
                        DestinationFolder = new DriveFile
                        {
                            Name = SourceFolderItem.ItemName,
                            MimeType = "application/vnd.google-apps.folder",
                            Parents = DriveParent == null ? null : new List<string> { DriveParent == "ROOT" ? "root" : DriveParent },
                        };
                        break;
                    default:
                        DestinationFolder = new Label { Name = ParentFolder == null ? SourceFolderItem.ItemName : ParentPath.Trim('/') + "/" + SourceFolderItem.ItemName, Type = "user" };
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
                    ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime,
                    ParentItemID = ParentFolder?.DestinationID,
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ERROR_FOLDER_NOT_CONVERTED, ex));
            }
        }

        /// <summary>
        /// A Drive file of the drive item's name, type and times in the destination of its
        /// folder (My Drive when that is unknown).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            string Parent = GetFolder(SourceDocumentItem.ParentItemID, ConverterParam)?.DestinationID;
            Parent = Parent == null || Parent == "ROOT" ? "root" : Parent;
            DriveItem SourceFile = SourceDocumentItem.Item as DriveItem;
            DriveFile File = new DriveFile
            {
                Name = SourceDocumentItem.ItemName ?? SourceFile?.Name,
                MimeType = SourceDocumentItem.MimeType ?? SourceFile?.File?.MimeType,
                CreatedTime = SourceFile?.CreatedDateTime?.UtcDateTime ?? SourceDocumentItem.ItemCreatedDateTime,
                ModifiedTime = SourceFile?.LastModifiedDateTime?.UtcDateTime ?? SourceDocumentItem.ItemDateTime,
                Parents = new List<string> { Parent },
            };
            return new DocumentItem(ConverterParam.DestinationEmailID, File)
            {
                ItemID = SourceDocumentItem.ItemID,
                ItemName = File.Name,
                Name = File.Name,
                ParentItemID = Parent,
                Path = SourceDocumentItem.Path,
                MimeType = File.MimeType,
                FileData = SourceDocumentItem.FileData,
                FileSize = SourceDocumentItem.FileSize,
                SizeEstimate = SourceDocumentItem.SizeEstimate,
                IsPartialData = SourceDocumentItem.IsPartialData,
                ItemDateTime = SourceDocumentItem.ItemDateTime,
                ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime,
            };
        }

        /// <summary>
        /// The iCalendar rule of the event's recurrence, as "RRULE:FREQ=WEEKLY;BYDAY=MO,WE" or
        /// "RRULE:FREQ=MONTHLY;BYDAY=-1FR;UNTIL=20241231T235959Z".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetRecurrence(Event SourceEvent)
        {
            RecurrencePattern Pattern = SourceEvent.Recurrence.Pattern;
            RecurrenceRange Range = SourceEvent.Recurrence.Range;
            bool Relative = Pattern.Type == RecurrencePatternType.RelativeMonthly || Pattern.Type == RecurrencePatternType.RelativeYearly;
            StringBuilder Rule = new StringBuilder("RRULE:FREQ=");
            switch (Pattern.Type)
            {
                case RecurrencePatternType.Daily:
                    Rule.Append("DAILY");
                    break;
                case RecurrencePatternType.Weekly:
                    Rule.Append("WEEKLY");
                    break;
                case RecurrencePatternType.AbsoluteMonthly:
                case RecurrencePatternType.RelativeMonthly:
                    Rule.Append("MONTHLY");
                    break;
                default:
                    Rule.Append("YEARLY");
                    break;
            }
            if (Pattern.Interval > 1)
                Rule.Append(";INTERVAL=" + Pattern.Interval);
            if (Pattern.Type != RecurrencePatternType.Daily && Pattern.DaysOfWeek?.Any() == true)
            {
                string Index = !Relative ? "" : Pattern.Index == WeekIndex.Last ? "-1" : ((int)(Pattern.Index ?? WeekIndex.First) + 1).ToString();
                Rule.Append(";BYDAY=" + string.Join(",", Pattern.DaysOfWeek.Select(d => Index + RuleDays[(int)d])));
            }
            if (!Relative && Pattern.DayOfMonth > 0 && Pattern.Type != RecurrencePatternType.Daily && Pattern.Type != RecurrencePatternType.Weekly)
                Rule.Append(";BYMONTHDAY=" + Pattern.DayOfMonth);
            if (Pattern.Month > 0 && (Pattern.Type == RecurrencePatternType.AbsoluteYearly || Pattern.Type == RecurrencePatternType.RelativeYearly))
                Rule.Append(";BYMONTH=" + Pattern.Month);
            if (Range?.Type == RecurrenceRangeType.EndDate && Range.EndDate != null)
                Rule.Append($";UNTIL={Range.EndDate.Year:D4}{Range.EndDate.Month:D2}{Range.EndDate.Day:D2}T235959Z");
            else if (Range?.Type == RecurrenceRangeType.Numbered && Range.NumberOfOccurrences > 0)
                Rule.Append(";COUNT=" + Range.NumberOfOccurrences);
            return Rule.ToString();
        }

        /// <summary>
        /// The system id of a Microsoft time zone name (a Windows or IANA id); "UTC" for none or
        /// an unknown one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetTimeZone(string TimeZoneName)
        {
            return !string.IsNullOrEmpty(TimeZoneName) && TimeZoneConverter.TZConvert.TryGetTimeZoneInfo(TimeZoneName, out TimeZoneInfo Zone) ? Zone.Id : "UTC";
        }
    }
}
