// Stand-in: written from the calls this project makes, not the library's code.
// A calendar appointment read from an iCalendar (.ics) file through Ical.Net.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Aspose.Email.Calendar
{
    /// <summary>How the time of an appointment is shown (X-MICROSOFT-CDO-BUSYSTATUS, or TRANSP).</summary>
    public enum MSBusyStatus
    {
        Free,
        Tentative,
        Busy,
        OutOfOffice
    }

    public class Appointment
    {
        private readonly string ics;

        private Appointment(string ics)
        {
            this.ics = ics;
            CalendarEvent vevent = IcsReader.FirstEvent(ics) ?? throw new FormatException("The calendar holds no event.");
            Location = vevent.Location;
            if (vevent.Organizer != null)
                Organizer = new MailAddress(IcsReader.Address(vevent.Organizer.Value), vevent.Organizer.CommonName);
            MicrosoftBusyStatus = ReadBusyStatus(vevent);
            foreach (Ical.Net.DataTypes.Attachment attachment in vevent.Attachments)
            {
                if (attachment.Data == null)
                    continue;
                string name = attachment.Parameters.Get("X-FILENAME") ?? attachment.Parameters.Get("FILENAME") ?? "attachment";
                Attachments.Add(new Email.Attachment(name, attachment.Data, attachment.FormatType));
            }
        }

        public static Appointment Load(string fileName)
        {
            return new Appointment(File.ReadAllText(fileName));
        }

        public string Location { get; }

        public MailAddress Organizer { get; }

        public MSBusyStatus MicrosoftBusyStatus { get; }

        public List<Email.Attachment> Attachments { get; } = new List<Email.Attachment>();

        /// <summary>The appointment as a meeting request: a text/calendar view with METHOD:REQUEST.</summary>
        public AlternateView RequestApointment()
        {
            var calendar = Ical.Net.Calendar.Load(ics);
            calendar.Method = "REQUEST";
            string text = new Ical.Net.Serialization.CalendarSerializer().SerializeToString(calendar);
            return new AlternateView(text, "text/calendar; method=REQUEST; charset=utf-8");
        }

        private static MSBusyStatus ReadBusyStatus(CalendarEvent vevent)
        {
            string status = vevent.Properties.Get<string>("X-MICROSOFT-CDO-BUSYSTATUS");
            switch ((status ?? "").ToUpperInvariant())
            {
                case "FREE":
                    return MSBusyStatus.Free;
                case "TENTATIVE":
                    return MSBusyStatus.Tentative;
                case "OOF":
                    return MSBusyStatus.OutOfOffice;
                case "BUSY":
                    return MSBusyStatus.Busy;
            }
            return string.Equals(vevent.Transparency, "TRANSPARENT", StringComparison.OrdinalIgnoreCase) ? MSBusyStatus.Free : MSBusyStatus.Busy;
        }
    }
}
