using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionHandler.Converter;
using Xunit;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;
using CalendarData = Google.Apis.Calendar.v3.Data;
using GoogleEvent = Google.Apis.Calendar.v3.Data.Event;
using Label = Google.Apis.Gmail.v1.Data.Label;
using GraphEvent = Microsoft.Graph.Event;
using IcsEvent = PrinoVex.Web.FileSystem.Documents.ICalendar.CalendarEvent;
using Ics = PrinoVex.Web.FileSystem.Documents.ICalendar;

namespace PrinoVex.Tests.Converters
{
    /// <summary>
    /// The rules the converters of the execution handler rest on: where a folder goes and what it
    /// is called, which address an attendee gets at the destination, and when a path too long for
    /// the destination sends a folder to its root.
    /// </summary>
    public class ConverterRulesTests
    {
        const string Destination = "jane@dest.example";

        static BaseConverter Make(string Name) =>
            (BaseConverter)Activator.CreateInstance(typeof(BaseConverter).Assembly.GetType("PrinoVex.Web.ExecutionHandler.Converter." + Name));

        static ConverterParam Param(WorkLoadType WorkLoadType, string Settings, params Folder[] Folders) =>
            new ConverterParam(Destination, WorkLoadType, JsonConvert.DeserializeObject<ModuleSettings>(Settings)) { Folders = Folders.ToList() };

        static Folder Mapped(string SourceID, string DestinationID, WorkLoadType WorkLoadType, string DestinationPath = null) =>
            new Folder { SourceID = SourceID, DestinationID = DestinationID, WorkLoadType = WorkLoadType, SourceName = SourceID, DestinationName = DestinationID, SourcePath = DestinationPath, DestinationPath = DestinationPath };

        /// <summary>
        /// The folder's destination name, parent and kind; the folder map holds the source
        /// parent "src-parent" (at "dst-parent", path "Work") and the destination's ROOT
        /// ("dst-root").
        /// </summary>
        [Theory]
        [InlineData("MicrosoftToMicrosoft", WorkLoadType.Email, "f1", "Projects", "src-parent", "Projects", "dst-parent", "MailFolder:Projects")]
        [InlineData("MicrosoftToMicrosoft", WorkLoadType.Contact, "f1", "Family", "unknown", "Family", "dst-root", "ContactFolder:Family")]
        [InlineData("PSTToMicrosoft", WorkLoadType.Calendar, "f1", "Birthdays", "src-parent", "Birthdays", "dst-parent", "Calendar:Birthdays")]
        [InlineData("GoogleToMicrosoft", WorkLoadType.Email, "INBOX", "INBOX", null, "Inbox", "dst-root", "MailFolder:Inbox")]
        [InlineData("GoogleToMicrosoft", WorkLoadType.Email, "Label_7", "Work/2024", "src-parent", "2024", "dst-parent", "MailFolder:2024")]
        [InlineData("MBOXToMicrosoft", WorkLoadType.Email, "f1", "SENT", "src-parent", "Sent Items", "dst-parent", "MailFolder:SENT")]
        [InlineData("GoogleToGoogle", WorkLoadType.Email, "Label_7", "Work/2024", "src-parent", "Work/2024", "dst-parent", "Label:Work/2024")]
        [InlineData("MicrosoftToGoogle", WorkLoadType.Email, "f1", "Sub", "src-parent", "Sub", "dst-parent", "Label:Work/Sub")]
        [InlineData("MicrosoftToGoogle", WorkLoadType.Email, "f1", "Sub", "unknown", "Sub", null, "Label:Sub")]
        [InlineData("MicrosoftToPST", WorkLoadType.Email, "f1", "Sub/1", "src-parent", "Sub_1", "src-parent", "MailFolder:")]
        [InlineData("ImapToGoogle", WorkLoadType.Email, "f1", "Snoozed", "unknown", "_Snoozed", null, "Label:_Snoozed")]
        public void FolderGoesUnderTheDestinationOfItsParent(string Converter, WorkLoadType WorkLoadType, string SourceID, string SourceName, string SourceParent,
            string ExpectedName, string ExpectedParent, string ExpectedFolder)
        {
            ConverterParam ConverterParam = Param(WorkLoadType, "{}", Mapped("src-parent", "dst-parent", WorkLoadType, "Work"), Mapped("ROOT", "dst-root", WorkLoadType));
            FolderItem Source = new FolderItem("jane@src.example", new Microsoft.Graph.MailFolder { DisplayName = "" })
            {
                ItemID = SourceID,
                ItemName = SourceName,
                ParentItemID = SourceParent,
                Path = SourceName,
                FolderType = FolderType.Email,
            };

            FolderItem Converted = Make(Converter).Convert(Source, ConverterParam);

            Assert.Equal(ExpectedName, Converted.ItemName);
            Assert.Equal(ExpectedParent, Converted.ParentItemID);
            string Name = Converted.Item switch
            {
                Microsoft.Graph.MailFolder f => f.DisplayName,
                Microsoft.Graph.ContactFolder f => f.DisplayName,
                Microsoft.Graph.Calendar f => f.Name,
                Label l => l.Name,
                _ => null,
            };
            Assert.Equal(ExpectedFolder, Converted.Item.GetType().Name + ":" + Name);
        }

        /// <summary>
        /// A folder whose parent is in the folder map but not made at the destination yet is
        /// named under the parent's source name, and the conversion ends.
        /// </summary>
        [Fact]
        public void GmailLabelUnderAParentNotMadeYetIsNamedAfterIt()
        {
            ConverterParam ConverterParam = Param(WorkLoadType.Email, "{}", new Folder { SourceID = "src-new", SourceName = "Projects", WorkLoadType = WorkLoadType.Email });
            FolderItem Source = new FolderItem("jane@src.example", null) { ItemID = "f1", ItemName = "Sub", ParentItemID = "src-new", Path = "Projects/Sub", FolderType = FolderType.Email };

            var Conversion = System.Threading.Tasks.Task.Run(() => Make("FilesystemToGoolge").Convert(Source, ConverterParam));

            Assert.True(Conversion.Wait(TimeSpan.FromSeconds(10)), "The label conversion did not end.");
            Assert.Equal("Projects/Sub", ((Label)Conversion.Result.Item).Name);
        }

        /// <summary>
        /// A message over 4 MiB goes to Gmail whole, as base64url like a small one.
        /// </summary>
        [Theory]
        [InlineData("ImapToGoogle")]
        [InlineData("ElasticSerachToGoogle")]
        public void ALargeMessageGoesToGmailWhole(string Converter)
        {
            string Mime = "Subject: Big\r\n\r\nWhy? >>> the rest is long.\r\n";
            EmailItem Source = new EmailItem("jane@src.example", new PrinoVex.Forensic.IndexerItems.MailItem())
            {
                ItemID = "m1", ParentItemID = "src-parent", Raw = Mime, SizeEstimate = 5 * 1048576, IsRead = true,
            };

            string Raw = ((global::Google.Apis.Gmail.v1.Data.Message)Make(Converter).Convert(Source, Param(WorkLoadType.Email, "{}", Mapped("src-parent", "dst-parent", WorkLoadType.Email))).Item).Raw;

            Assert.DoesNotContain(Raw, c => c == '+' || c == '/' || c == '=');
            string Base64 = Raw.Replace('-', '+').Replace('_', '/');
            Assert.Equal(Mime, System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(Base64.PadRight(Base64.Length + (4 - Base64.Length % 4) % 4, '='))));
        }

        /// <summary>
        /// An event written to an iCalendar file keeps its busy time and its attendees' answers: a
        /// Google event that leaves transparency at its default is opaque and busy, accepted is
        /// CONFIRMED and declined CANCELLED; a Microsoft 365 event shown as busy is opaque, and one
        /// whose start and end name no zone takes the item's zone, its times too.
        /// </summary>
        [Fact]
        public void AnEventWrittenToAFileKeepsItsBusyTimeAndAnswers()
        {
            ConverterParam ConverterParam = Param(WorkLoadType.Calendar, "{}", Mapped("cal", "dst-cal", WorkLoadType.Calendar));
            var FromGoogle = (IcsEvent)Make("GoogleToFileSystem").Convert(new CalendarItem("ann@src.example", new GoogleEvent
            {
                Summary = "Review",
                Start = new CalendarData.EventDateTime { DateTimeRaw = "2024-03-04T09:00:00+01:00", TimeZone = "Europe/Berlin" },
                End = new CalendarData.EventDateTime { DateTimeRaw = "2024-03-04T10:00:00+01:00", TimeZone = "Europe/Berlin" },
                Created = DateTime.UtcNow,
                Updated = DateTime.UtcNow,
                Attendees = new List<CalendarData.EventAttendee>
                {
                    new CalendarData.EventAttendee { Email = "bob@src.example", ResponseStatus = "accepted" },
                    new CalendarData.EventAttendee { Email = "carol@src.example", ResponseStatus = "declined" },
                },
            }) { ItemID = "e1", ParentItemID = "cal" }, ConverterParam).Item;
            Assert.Equal(Ics.Transparency.OPAQUE, FromGoogle.Transp);
            Assert.Equal(Ics.CalendarBusyStatus.Busy, FromGoogle.CalendarBusyStatus);
            Assert.Equal(new[] { Ics.EventStatus.CONFIRMED, Ics.EventStatus.CANCELLED }, FromGoogle.Attendees.Select(a => a.PartStatus));

            var FromMicrosoft = (IcsEvent)Make("MicrosoftToFileSystem").Convert(new CalendarItem("ann@src.example", new GraphEvent
            {
                Subject = "Review",
                Start = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2024-03-04T09:00:00" },
                End = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2024-03-04T10:00:00" },
                CreatedDateTime = DateTimeOffset.UtcNow,
                LastModifiedDateTime = DateTimeOffset.UtcNow,
                Categories = new List<string>(),
                ShowAs = Microsoft.Graph.FreeBusyStatus.Busy,
            }) { ItemID = "e2", ParentItemID = "cal", TimeZone = "Europe/Berlin" }, ConverterParam).Item;
            Assert.Equal(Ics.Transparency.OPAQUE, FromMicrosoft.Transp);
            Assert.Equal(("Europe/Berlin", "Europe/Berlin"), (FromMicrosoft.StartTimeZone, FromMicrosoft.EndTimeZone));
            Assert.Equal(("20240304T080000Z", "20240304T090000Z"), (FromMicrosoft.StartDate, FromMicrosoft.EndDate));
        }

        /// <summary>
        /// A Microsoft 365 series that ends after a number of occurrences keeps that count in the
        /// file.
        /// </summary>
        [Theory]
        [InlineData(Microsoft.Graph.RecurrencePatternType.Weekly)]
        [InlineData(Microsoft.Graph.RecurrencePatternType.AbsoluteYearly)]
        public void ASeriesWrittenToAFileEndsAfterItsCount(Microsoft.Graph.RecurrencePatternType Type)
        {
            var Series = (IcsEvent)Make("MicrosoftToFileSystem").Convert(new CalendarItem("ann@src.example", new GraphEvent
            {
                Subject = "Review",
                Start = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2024-03-04T09:00:00", TimeZone = "UTC" },
                End = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2024-03-04T10:00:00", TimeZone = "UTC" },
                CreatedDateTime = DateTimeOffset.UtcNow,
                LastModifiedDateTime = DateTimeOffset.UtcNow,
                Categories = new List<string>(),
                Recurrence = new Microsoft.Graph.PatternedRecurrence
                {
                    Pattern = new Microsoft.Graph.RecurrencePattern { Type = Type, Interval = 1, Month = 3, DayOfMonth = 4, DaysOfWeek = new[] { Microsoft.Graph.DayOfWeek.Monday } },
                    Range = new Microsoft.Graph.RecurrenceRange { Type = Microsoft.Graph.RecurrenceRangeType.Numbered, NumberOfOccurrences = 5 },
                },
            }) { ItemID = "e3", ParentItemID = "cal" }, Param(WorkLoadType.Calendar, "{}", Mapped("cal", "dst-cal", WorkLoadType.Calendar))).Item;

            Assert.Contains("COUNT=5", Series.Recurrence);
        }

        /// <summary>
        /// An event read from a file goes to Microsoft 365 into its folder's calendar, under its
        /// own ID, the file's path.
        /// </summary>
        [Fact]
        public void AnEventFromAFileGoesIntoItsFoldersCalendar()
        {
            string Ics = Path.GetTempFileName();
            File.WriteAllText(Ics, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\nBEGIN:VEVENT\r\nUID:e4\r\nDTSTAMP:20240301T000000Z\r\n"
                + "DTSTART:20240304T090000Z\r\nDTEND:20240304T100000Z\r\nSUMMARY:Review\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            try
            {
                CalendarItem Converted = Make("FilesystemToMicrosoft").Convert(new CalendarItem("ann@src.example", Aspose.Email.Calendar.Appointment.Load(Ics)) { ItemID = Ics, ParentItemID = "cal" },
                    Param(WorkLoadType.Calendar, "{}", Mapped("cal", "dst-cal", WorkLoadType.Calendar)));

                Assert.Equal((Ics, "dst-cal"), (Converted.ItemID, Converted.ParentItemID));
            }
            finally
            {
                File.Delete(Ics);
            }
        }

        /// <summary>
        /// A Lotus Notes series on a weekday of a week of the year (here the second Tuesday) is
        /// indexed on that weekday.
        /// </summary>
        [Fact]
        public void ANotesSeriesOnAWeekdayOfTheYearKeepsItsDay()
        {
            var Notes = new PrinoVex.Web.LotusNotes.NSFServiceContract.NotesCalendarResponse
            {
                Subject = "Review",
                STARTDATETIME = new DateTime(2024, 3, 12, 9, 0, 0, DateTimeKind.Utc),
                EndDateTime = new DateTime(2024, 3, 12, 10, 0, 0, DateTimeKind.Utc),
                Repeats = "1", RepeatUnit = "YP", RepeatAdjust = new[] { "2.2" }, RepeatHow = "", RepeatInterval = "", RepeatFor = "",
            };

            var Indexed = (PrinoVex.Forensic.IndexerItems.CalendarItem)Make("LotusNotesToElasticSearch").Convert(new CalendarItem("ann@src.example", Notes) { ItemID = "n1", ParentItemID = "cal" },
                Param(WorkLoadType.Calendar, "{}", Mapped("cal", "dst-cal", WorkLoadType.Calendar, "Calendar"))).Item;

            Assert.Equal(TORTEZA.SysMessagingItems.WeekDays.Tuesday, Indexed.RecurrenceObject.YearlyRecurrence.WeekDaysEnum);
        }

        /// <summary>
        /// A Google event whose recurrence rule cannot be written to a PST (a month day counted
        /// from the end) carries the failure as a warning.
        /// </summary>
        [Fact]
        public void AGoogleRuleAPstCannotHoldIsAWarning()
        {
            CalendarItem Converted = Make("GoogleToPST").Convert(new CalendarItem("ann@src.example", new GoogleEvent
            {
                Summary = "Review",
                Start = new CalendarData.EventDateTime { DateTimeRaw = "2024-03-31T09:00:00Z", TimeZone = "UTC" },
                End = new CalendarData.EventDateTime { DateTimeRaw = "2024-03-31T10:00:00Z", TimeZone = "UTC" },
                Organizer = new GoogleEvent.OrganizerData { Email = "ann@src.example" },
                Recurrence = new List<string> { "RRULE:FREQ=MONTHLY;BYMONTHDAY=-1" },
            }) { ItemID = "e5", ParentItemID = "cal", Attachments = new List<DocumentItem>() }, Param(WorkLoadType.Calendar, "{}", Mapped("cal", "dst-cal", WorkLoadType.Calendar)));

            Assert.NotEmpty(Converted.WarningErrors);
        }

        /// <summary>
        /// A Google contact in no contact group is written to a file as well, in the root folder.
        /// </summary>
        [Fact]
        public void AGoogleContactInNoGroupIsWrittenToAFile()
        {
            var Person = new global::Google.Apis.PeopleService.v1.Data.Person { Names = new List<global::Google.Apis.PeopleService.v1.Data.Name> { new global::Google.Apis.PeopleService.v1.Data.Name { GivenName = "Bob" } } };

            ContactItem Converted = Make("GoogleToFileSystem").Convert(new ContactItem("ann@src.example", Person) { ItemID = "c1", ItemName = "Bob" }, Param(WorkLoadType.Contact, "{}", Mapped("ROOT", "dst-root", WorkLoadType.Contact)));

            Assert.Equal(("Bob", "dst-root"), (((PrinoVex.Web.FileSystem.Documents.VCards.VCard)Converted.Item).FirstName, Converted.ParentItemID));
        }

        /// <summary>
        /// A file system message uploaded to the drive as an .eml file holds the message's MIME
        /// text as it was read.
        /// </summary>
        [Fact]
        public void AMessageUploadedAsEmlHoldsItsMimeText()
        {
            string Mime = "Subject: Note\r\nContent-Type: multipart/mixed; boundary=\"----=_Part_1\"\r\n\r\n------=_Part_1\r\n\r\nHi_there-\r\n------=_Part_1--\r\n";
            EmailItem Source = new EmailItem("jane@src.example", null) { ItemID = "m1", ItemName = "Inbox/Note.eml", Raw = Mime };

            DocumentItem Document = Make("FilesystemToMicrosoft").ConvertEMLMime(Source, Param(WorkLoadType.Email, "{}", Mapped("Document_EmailFolder", "dst-drive", WorkLoadType.Email)));

            Assert.Equal(Mime, System.Text.Encoding.UTF8.GetString(Document.FileData));
        }

        /// <summary>
        /// A Microsoft 365 or Gmail message written to a file, as it stands or exported as EML,
        /// keeps its MIME bytes, 8-bit text in another charset than UTF-8 included.
        /// </summary>
        [Theory]
        [InlineData("MicrosoftToFileSystem", "{}")]
        [InlineData("GoogleToFileSystem", "{}")]
        [InlineData("MicrosoftToEML", "{\"Email\":{\"SourceExportMode\":\"EWS\",\"DestinationExportMode\":\"EML\"}}")]
        [InlineData("GoogleToEML", "{\"Email\":{\"SourceExportMode\":\"Gmail\",\"DestinationExportMode\":\"EML\"}}")]
        public void AMessageWrittenToAFileKeepsItsMimeBytes(string Converter, string Settings)
        {
            byte[] Mime = System.Text.Encoding.Latin1.GetBytes("Subject: Caf\u00e9\r\nContent-Type: text/plain; charset=iso-8859-1\r\nContent-Transfer-Encoding: 8bit\r\n\r\nCaf\u00e9 cr\u00e8me\r\n");
            object Message = Converter.StartsWith("Google")
                ? new global::Google.Apis.Gmail.v1.Data.Message { Raw = System.Convert.ToBase64String(Mime).Replace('+', '-').Replace('/', '_') }
                : new Microsoft.Exchange.WebServices.Data.EmailMessage(null) { MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("iso-8859-1", Mime) };

            EmailItem Converted = Make(Converter).Convert(new EmailItem("jane@src.example", Message) { ItemID = "m1", ParentItemID = "src-parent" },
                Param(WorkLoadType.Email, Settings, Mapped("src-parent", "dst-parent", WorkLoadType.Email)));

            Assert.Equal(Mime, Converted.Item);
        }

        /// <summary>
        /// User mappings come before group mappings; groups count only where the caller allows
        /// them; an address that maps to nothing gives null.
        /// </summary>
        [Theory]
        [InlineData("ann@src.example", true, "ann@dst.example")]
        [InlineData("team@src.example", true, "team@dst.example")]
        [InlineData("team@src.example", false, null)]
        [InlineData("both@src.example", true, "both-user@dst.example")]
        [InlineData("stranger@elsewhere.example", true, null)]
        public void AddressMapsThroughUsersThenGroups(string Source, bool UseGroupMapping, string Expected)
        {
            BaseConverter Converter = Mapping(Make("GoogleToGoogle"));

            Assert.Equal(Expected, Converter.GetMappingResourceEmail(Source, UseGroupMapping));
        }

        static BaseConverter Mapping(BaseConverter Converter)
        {
            Converter.UserCollection = new List<User>
            {
                new User { SourceEmailID = "ann@src.example", DestinationEmailID = "ann@dst.example" },
                new User { SourceEmailID = "both@src.example", DestinationEmailID = "both-user@dst.example" },
            };
            Converter.GroupCollection = new List<Group>
            {
                new Group { SourceEmailID = "team@src.example", DestinationEmailID = "team@dst.example" },
                new Group { SourceEmailID = "both@src.example", DestinationEmailID = "both-group@dst.example" },
            };
            return Converter;
        }

        /// <summary>
        /// An event's organizer and attendees reach the destination at their mapped addresses
        /// (groups as the calendar settings allow); an unmapped address stays as it was.
        /// </summary>
        [Theory]
        [InlineData("MicrosoftToMicrosoft", true, "team@dst.example")]
        [InlineData("MicrosoftToMicrosoft", false, "team@src.example")]
        [InlineData("GoogleToMicrosoft", true, "team@dst.example")]
        [InlineData("GoogleToGoogle", true, "team@dst.example")]
        public void EventAddressesAreMapped(string Converter, bool UseGroupMapping, string ExpectedGroup)
        {
            string[] Attendees = { "ann@src.example", "team@src.example", "stranger@elsewhere.example" };
            object Event = Converter == "MicrosoftToMicrosoft"
                ? new GraphEvent
                {
                    Organizer = new Microsoft.Graph.Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = "ann@src.example" } },
                    Attendees = Attendees.Select(a => new Microsoft.Graph.Attendee { EmailAddress = new Microsoft.Graph.EmailAddress { Address = a } }).ToList(),
                }
                : new GoogleEvent
                {
                    Summary = "Review",
                    Start = new CalendarData.EventDateTime { DateTimeRaw = "2024-03-04T09:00:00+01:00", TimeZone = "Europe/Berlin" },
                    End = new CalendarData.EventDateTime { DateTimeRaw = "2024-03-04T10:00:00+01:00", TimeZone = "Europe/Berlin" },
                    Organizer = new GoogleEvent.OrganizerData { Email = "ann@src.example" },
                    Attendees = Attendees.Select(a => new CalendarData.EventAttendee { Email = a }).ToList(),
                };
            CalendarItem Source = new CalendarItem("ann@src.example", Event) { ItemID = "e1", ParentItemID = "cal" };

            CalendarItem Converted = Mapping(Make(Converter)).Convert(Source,
                Param(WorkLoadType.Calendar, "{\"Calendar\":{\"UseGroupMapping\":" + UseGroupMapping.ToString().ToLower() + "}}", Mapped("cal", "dst-cal", WorkLoadType.Calendar)));

            (string Organizer, string[] Addresses) = Converted.Item is GraphEvent Graph
                ? (Graph.Organizer.EmailAddress.Address, Graph.Attendees.Select(a => a.EmailAddress.Address).ToArray())
                : (((GoogleEvent)Converted.Item).Organizer.Email, ((GoogleEvent)Converted.Item).Attendees.Select(a => a.Email).ToArray());
            Assert.Equal("ann@dst.example", Organizer);
            Assert.Equal(new[] { "ann@dst.example", ExpectedGroup, "stranger@elsewhere.example" }, Addresses);
            Assert.Equal("dst-cal", Converted.ParentItemID);
        }

        /// <summary>
        /// A folder whose destination path (its parent's, "\Inbox\Deep", 11 characters, a
        /// backslash and its name "Name") would pass the document MaxPathLength goes under the
        /// destination's root; at the limit it stays under its parent.
        /// </summary>
        [Theory]
        [InlineData("MicrosoftToMicrosoft", 16, "dst-parent")]
        [InlineData("MicrosoftToMicrosoft", 15, "dst-root")]
        [InlineData("MicrosoftToFileSystem", 16, "dst-parent")]
        [InlineData("MicrosoftToFileSystem", 15, "dst-root")]
        [InlineData("FilesystemToMicrosoft", 15, "dst-root")]
        [InlineData("MicrosoftToGoogle", 15, null)]
        [InlineData("MicrosoftToPST", 15, null)]
        public void LongPathGoesToRoot(string Converter, int MaxPathLength, string ExpectedParent)
        {
            string ParentDirectory = Path.Combine(Path.GetTempPath(), "Deep");
            ConverterParam ConverterParam = Param(WorkLoadType.Email, "{\"Document\":{\"MaxPathLength\":" + MaxPathLength + "}}",
                Mapped("src-parent", "dst-parent", WorkLoadType.Email, "\\Inbox\\Deep"), Mapped(ParentDirectory, "dst-parent", WorkLoadType.Email, "\\Inbox\\Deep"),
                Mapped("ROOT", "dst-root", WorkLoadType.Email));
            FolderItem Source = new FolderItem("jane@src.example", new DirectoryInfo(Path.Combine(ParentDirectory, "Name")))
            {
                ItemID = "f1",
                ItemName = "Name",
                ParentItemID = "src-parent",
                Path = "Inbox/Deep/Name",
                FolderType = Converter == "FilesystemToMicrosoft" ? FolderType.MAIL : FolderType.User,
            };

            FolderItem Converted = Make(Converter).Convert(Source, ConverterParam);

            Assert.Equal(ExpectedParent, Converted.ParentItemID);
        }
    }
}
