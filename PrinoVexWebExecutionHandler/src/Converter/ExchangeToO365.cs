using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EWS = Microsoft.Exchange.WebServices.Data;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Exchange (EWS) to Microsoft 365: mail keeps its EWS message with the MIME, folders and
    /// documents go as from Microsoft 365; contacts and appointments become Graph contacts and
    /// events (their recurrence is not carried over).
    /// </summary>
    public class ExchangeToO365 : MicrosoftToMicrosoft
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            ContactItem DestinationContactItem = base.Convert(SourceContactItem, ConverterParam);
            if (SourceContactItem.Item is EWS.Contact Contact)
                DestinationContactItem.Item = ToGraphContact(Contact);
            return DestinationContactItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            CalendarItem DestinationCalendarItem = base.Convert(SourceCalendarItem, ConverterParam);
            if (SourceCalendarItem.Item is EWS.Appointment Appointment)
            {
                DestinationCalendarItem.Item = ToGraphEvent(Appointment);
                MapAddresses((Event)DestinationCalendarItem.Item, ConverterParam);
            }
            return DestinationCalendarItem;
        }

        /// <summary>
        /// The Graph contact of an EWS contact: names, work, addresses, phones and mail addresses.
        /// </summary>
        public static Contact ToGraphContact(EWS.Contact Contact)
        {
            PhysicalAddress Address(EWS.PhysicalAddressKey Key)
            {
                EWS.PhysicalAddressEntry Entry = Contact.PhysicalAddresses[Key];
                return Entry == null ? null : new PhysicalAddress { Street = Entry.Street, City = Entry.City, State = Entry.State, PostalCode = Entry.PostalCode, CountryOrRegion = Entry.CountryOrRegion };
            }
            List<string> Phones(params EWS.PhoneNumberKey[] Keys) => Keys.Select(k => Contact.PhoneNumbers[k]).Where(p => !string.IsNullOrEmpty(p)).ToList();
            return new Contact
            {
                DisplayName = Contact.DisplayName,
                GivenName = Contact.GivenName,
                MiddleName = Contact.MiddleName,
                Surname = Contact.Surname,
                Initials = Contact.Initials,
                Generation = Contact.Generation,
                NickName = Contact.NickName,
                FileAs = Contact.FileAs,
                CompanyName = Contact.CompanyName,
                Department = Contact.Department,
                JobTitle = Contact.JobTitle,
                Profession = Contact.Profession,
                Manager = Contact.Manager,
                AssistantName = Contact.AssistantName,
                OfficeLocation = Contact.OfficeLocation,
                BusinessHomePage = Contact.BusinessHomePage,
                SpouseName = Contact.SpouseName,
                Children = Contact.Children?.ToList(),
                Birthday = Contact.Birthday.HasValue ? new DateTimeOffset(DateTime.SpecifyKind(Contact.Birthday.Value, DateTimeKind.Utc)) : (DateTimeOffset?)null,
                EmailAddresses = Enum.GetValues<EWS.EmailAddressKey>().Select(k => Contact.EmailAddresses[k]).Where(e => !string.IsNullOrEmpty(e?.Address))
                    .Select(e => new EmailAddress { Address = e.Address, Name = e.Name }).ToList(),
                BusinessPhones = Phones(EWS.PhoneNumberKey.BusinessPhone, EWS.PhoneNumberKey.BusinessPhone2),
                HomePhones = Phones(EWS.PhoneNumberKey.HomePhone, EWS.PhoneNumberKey.HomePhone2),
                MobilePhone = Contact.PhoneNumbers[EWS.PhoneNumberKey.MobilePhone],
                ImAddresses = Enum.GetValues<EWS.ImAddressKey>().Select(k => Contact.ImAddresses[k]).Where(a => !string.IsNullOrEmpty(a)).ToList(),
                BusinessAddress = Address(EWS.PhysicalAddressKey.Business),
                HomeAddress = Address(EWS.PhysicalAddressKey.Home),
                OtherAddress = Address(EWS.PhysicalAddressKey.Other),
                PersonalNotes = Contact.Body?.Text,
                Categories = Contact.Categories?.ToList(),
            };
        }

        /// <summary>
        /// The Graph event of an EWS appointment, its times in its own zones.
        /// </summary>
        public static Event ToGraphEvent(EWS.Appointment Appointment)
        {
            DateTimeTimeZone Time(DateTime Value, TimeZoneInfo Zone) => new DateTimeTimeZone
            {
                DateTime = (Zone == null || Value.Kind != DateTimeKind.Utc ? Value : TimeZoneInfo.ConvertTimeFromUtc(Value, Zone)).ToString("yyyy-MM-ddTHH:mm:ss"),
                TimeZone = Zone?.Id ?? (Value.Kind == DateTimeKind.Utc ? "UTC" : TimeZoneInfo.Local.Id),
            };
            IEnumerable<Attendee> Attendees(IEnumerable<EWS.Attendee> List, AttendeeType Type) =>
                (List ?? Enumerable.Empty<EWS.Attendee>()).Select(a => new Attendee { Type = Type, EmailAddress = new EmailAddress { Address = a.Address, Name = a.Name } });
            return new Event
            {
                Subject = Appointment.Subject,
                Body = Appointment.Body == null ? null : new ItemBody { Content = Appointment.Body.Text, ContentType = Appointment.Body.BodyType == EWS.BodyType.HTML ? BodyType.Html : BodyType.Text },
                Start = Time(Appointment.Start, Appointment.StartTimeZone),
                End = Time(Appointment.End, Appointment.EndTimeZone ?? Appointment.StartTimeZone),
                OriginalStartTimeZone = Appointment.StartTimeZone?.Id,
                OriginalEndTimeZone = (Appointment.EndTimeZone ?? Appointment.StartTimeZone)?.Id,
                IsAllDay = Appointment.IsAllDayEvent,
                Location = string.IsNullOrEmpty(Appointment.Location) ? null : new Location { DisplayName = Appointment.Location },
                Organizer = Appointment.Organizer == null ? null : new Recipient { EmailAddress = new EmailAddress { Address = Appointment.Organizer.Address, Name = Appointment.Organizer.Name } },
                Attendees = Attendees(Appointment.RequiredAttendees, AttendeeType.Required).Concat(Attendees(Appointment.OptionalAttendees, AttendeeType.Optional))
                    .Concat(Attendees(Appointment.Resources, AttendeeType.Resource)).ToList(),
                ShowAs = Appointment.LegacyFreeBusyStatus == EWS.LegacyFreeBusyStatus.NoData ? FreeBusyStatus.Busy : (FreeBusyStatus)(int)Appointment.LegacyFreeBusyStatus,
                Importance = (Importance)(int)Appointment.Importance,
                Sensitivity = (Sensitivity)(int)Appointment.Sensitivity,
                IsReminderOn = Appointment.IsReminderSet,
                ReminderMinutesBeforeStart = Appointment.ReminderMinutesBeforeStart,
                Categories = Appointment.Categories?.ToList(),
            };
        }
    }
}
