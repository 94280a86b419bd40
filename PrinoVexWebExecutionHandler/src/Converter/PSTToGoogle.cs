/*
 * Turns items read from a PST source into Google objects for the destination account: Graph
 * contacts become People API persons, Graph events become Calendar events, EWS mail and post items
 * become Gmail messages, and files and folders become Drive files, labels, calendars or contact
 * groups. ConverterParam.Folders is the shared lookup table. Every item conversion resolves its
 * source folder ID to a destination ID there, so a folder's mapping needs to be in that list
 * before the items under it are converted. An unmapped folder gives a null parent, group or
 * organizer, or, for mail, no result at all. Contact, calendar, email and folder failures are
 * rethrown as ConvertException with a type-specific error code, while document failures propagate
 * unchanged.
 */
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.PeopleService.v1.Data;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TimeZoneConverter;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;
using Date = Google.Apis.PeopleService.v1.Data.Date;
using EmailAddress = Google.Apis.PeopleService.v1.Data.EmailAddress;
using Error = PrinoVex.Web.Common.Error;
using File = Google.Apis.Drive.v3.Data.File;
using Organization = Google.Apis.PeopleService.v1.Data.Organization;
using Person = Google.Apis.PeopleService.v1.Data.Person;
using Sensitivity = Microsoft.Graph.Sensitivity;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Specialises MicrosoftToGoogle for PST sources. The email and calendar folder cases start
    /// from base.Convert and then adjust its result, while every other overload builds its output
    /// directly here.
    /// </summary>
    public class PSTToGoogle : MicrosoftToGoogle
    {
        /// <summary>
        /// Maps Outlook well-known folder names to Gmail label names. Keys are matched
        /// case-sensitively against the label name, so "Inbox" becomes INBOX but "inbox" is left
        /// alone. In the folder overload, Archive becomes a system label and Outbox a user label,
        /// and every other entry becomes a system label.
        /// </summary>
        private Dictionary<string, string> EmailFolderMappings = new Dictionary<string, string>
        {
            { "Outbox", "Outlook Outbox" },
            { "Archive", "CATEGORY_PERSONAL" },
            { "Inbox", "INBOX" },
            { "Sent Items", "SENT" },
            { "Drafts", "DRAFT" },
            { "Junk E-mail", "SPAM"},
            { "Deleted Items", "TRASH"}
        };

        /// <summary>
        /// Lower-case label names that are reserved in Gmail. A top-level email folder whose
        /// lower-cased name is in this list is prefixed with "_" before the Outlook mapping runs.
        /// "Sent Items" lower-cases to "sent items", which is not listed, so it escapes the prefix
        /// and still maps to SENT.
        /// </summary>
        private List<string> GsuitFolderCollection = new List<string>
        {
            "important",
                   "chats",
                   "chat",
                   "spam",
                   "all mail",
                   "snoozed",
                   "starred",
                   "scheduled",
                   "social",
                   "updates",
                   "promotions",
                   "forums",
                   "sent",
                   "trash",
                   "unread"
        };

        /// <summary>
        /// Keys are a mapped label name or an importance name. Values are SourceID strings looked
        /// up in ConverterParam.Folders to find the destination label IDs added to archived and
        /// low-importance messages.
        /// </summary>
        private Dictionary<string, string> EmailLabelMappings = new Dictionary<string, string>
        {
            { "CATEGORY_PERSONAL", "Email_ArchiveEmail"},
            { "Low", "Email_LowPriorityEmail" },
        };

        /// <summary>
        /// Outlook contact folder names that the folder overload turns into Google system group
        /// names. Matching is exact and case-sensitive.
        /// </summary>
        private List<string> GsuitContactFolderCollection = new List<string>
        {
            "Coworkers",
            "Family",
            "Friends",
            "Contacts",
        };

        public PSTToGoogle()
        {
        }

        /// <summary>
        /// Converts a Microsoft DocumentItem to Google DocumentItem
        /// </summary>
        /// <param name="SourceDocumentItem">Microsoft DocumentItem</param>
        /// <returns>Google DocumentItem</returns>
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            // Builds a Drive File from the source's MIME type, name and timestamps, places it
            // under the mapped parent folder, and copies the bookkeeping fields, including
            // FileData, onto the destination item. ItemCreatedDateTime and ItemDateTime must have
            // values, because casting a null nullable DateTime throws InvalidOperationException.
            DocumentItem destinationDocumentItem = null;
            try
            {
                // Item must hold a FileInfo. Any other type makes this cast throw
                // InvalidCastException, which the catch below passes on as it is.
                FileInfo fileItem = (FileInfo)SourceDocumentItem.Item;
                var fileObject = new File
                {
                    MimeType = SourceDocumentItem.MimeType,
                    Name = SourceDocumentItem.ItemName,
                    CreatedTime = (DateTime)SourceDocumentItem.ItemCreatedDateTime,
                    ModifiedTime = (DateTime)SourceDocumentItem.ItemDateTime,
                };

                // A file whose parent folder was not mapped gets no parents, and its
                // ParentItemID is then null.
                if (ConverterParam.Folders.FirstOrDefault(f => f.SourceID == SourceDocumentItem.ParentItemID) == null)
                {
                    fileObject.Parents = null;
                }
                else
                {
                    // The same lookup runs a second time to read DestinationID. If several
                    // mappings share a SourceID, FirstOrDefault returns the first one, matching
                    // the check above.
                    fileObject.Parents = new List<string>
                    {
                      ConverterParam.Folders.FirstOrDefault(f => f.SourceID == SourceDocumentItem.ParentItemID).DestinationID
                    };

                    // The parent marker "ROOT" is lower-cased to "root", the Drive alias for My
                    // Drive.
                    if (fileObject.Parents[0] == "ROOT")
                    {
                        fileObject.Parents[0] = "root";
                    }
                }

                // ParentItemID takes the Drive parent id, already turned into "root", rather than
                // the source parent, so code downstream sees destination ids.
                destinationDocumentItem = new DocumentItem(ConverterParam.DestinationEmailID, fileObject)
                {
                    ItemDateTime = SourceDocumentItem.ItemDateTime,
                    ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime,
                    ItemID = SourceDocumentItem.ItemID,
                    ParentItemID = fileObject.Parents?[0],
                    SizeEstimate = SourceDocumentItem.SizeEstimate,
                    Path = SourceDocumentItem.Path,
                    FileData = SourceDocumentItem.FileData,
                    MimeType = SourceDocumentItem.MimeType,
                    IsPartialData = SourceDocumentItem.IsPartialData,
                    ItemName = SourceDocumentItem.ItemName
                };

            }
            catch (Exception)
            {
                // Rethrows with the original stack and type. The other overloads wrap their
                // failures in ConvertException instead.
                throw;
            }

            return destinationDocumentItem;

        }

        /// <summary>
        /// Converts a Microsoft ContactItem to Google ContactItem
        /// </summary>
        /// <param name="ContactItem">Microsoft ContactItem</param>
        /// <returns>Google ContactItem</returns>
        public override ContactItem Convert(ContactItem ContactItem, ConverterParam converterParam)
        {
            // Copies a Graph Contact field by field into a People API Person. Organizations, Names
            // and Nicknames always get exactly one entry, even when every source field is null.
            // The other list fields are set only when they receive at least one entry.
            ContactItem destinationContactItem = null;
            try
            {
                // Item must be a Microsoft.Graph.Contact. Otherwise this cast throws and the catch
                // reports ERROR_CONTACT_NOT_CONVERTED.
                Microsoft.Graph.Contact SourceItem = (Microsoft.Graph.Contact)ContactItem.Item;
                Person Contact = new Person();
                List<Organization> organizations = new List<Organization>();
                organizations.Add(new Organization()
                {
                    Name = SourceItem.CompanyName,
                    Title = SourceItem.JobTitle,
                    Department = SourceItem.Department,
                    Location = SourceItem.OfficeLocation,
                    JobDescription = SourceItem.Profession,
                });
                Contact.Organizations = organizations;

                // Each address is converted in source order. An entry with no Name and a null
                // Address throws on Contains and aborts the whole contact.
                if (SourceItem.EmailAddresses != null && SourceItem.EmailAddresses.Count() > 0)
                {
                    List<EmailAddress> emailAddresses = new List<EmailAddress>();
                    foreach (var address in SourceItem.EmailAddresses)
                    {
                        // A missing display name is derived from the address and written back onto
                        // the source Graph object. For example, "a.b@c" gives "a.b". LastIndexOf
                        // finds the last '@', so "x@y@z" gives "x@y", and an address with no '@'
                        // is used whole.
                        if (string.IsNullOrEmpty(address.Name))
                        {
                            if (address.Address.Contains("@"))
                            {
                                address.Name = address.Address.Substring(0, address.Address.LastIndexOf("@"));
                            }
                            else
                            {
                                address.Name = address.Address;
                            }
                        }

                        emailAddresses.Add(new EmailAddress()
                        {
                            DisplayName = address.Name,
                            Value = address.Address
                        });
                        // This runs on every pass, but it assigns the same list each time, so the
                        // Person ends up holding all the addresses.
                        Contact.EmailAddresses = emailAddresses;
                    }
                }

                List<global::Google.Apis.PeopleService.v1.Data.Name> names = new List<Name>();
                // DisplayName joins the given, middle and surname parts with single spaces, and a
                // null part concatenates as empty text. For example, GivenName "Ann", MiddleName
                // null and Surname "Lee" give "Ann  Lee" with two spaces, and DisplayNameLastFirst
                // gives "Lee Ann".
                names.Add(new Name()
                {
                    MiddleName = SourceItem.MiddleName,
                    FamilyName = SourceItem.Surname,
                    GivenName = SourceItem.GivenName,
                    HonorificPrefix = SourceItem.Title,
                    HonorificSuffix = SourceItem.Generation,
                    PhoneticFamilyName = SourceItem.YomiSurname,
                    PhoneticGivenName = SourceItem.YomiGivenName,
                    DisplayNameLastFirst = SourceItem.Surname + " " + SourceItem.GivenName,
                    DisplayName = SourceItem.GivenName + " " + SourceItem.MiddleName + " " + SourceItem.Surname
                });

                Contact.Names = names;

                if (SourceItem.ImAddresses != null && SourceItem.ImAddresses.Count() > 0)
                {
                    // Each IM address adds one entry to a shared list, with the address as its
                    // FormattedProtocol.
                    List<ImClient> imClients = new List<ImClient>();
                    foreach (var address in SourceItem.ImAddresses)
                    {
                        imClients.Add(new ImClient()
                        {
                            FormattedProtocol = address
                        });

                        Contact.ImClients = imClients;

                        if (Contact.ImClients?.Count > 0)
                        {
                            // Marks the entry just added, so every IM client ends up with Username
                            // "IM Address".
                            Contact.ImClients[Contact.ImClients.Count() - 1].Username = "IM Address";
                        }

                    }
                }

                // Relations, URLs, phone numbers and addresses each build one shared list. The
                // list is set on the Person only when at least one entry is added, so the field
                // stays null when there is nothing to add.
                List<Relation> relations = new List<Relation>();
                // Entries are added in this order: manager, assistant, spouse, then each child in
                // source order. All of them share one Relations list.
                if (!String.IsNullOrEmpty(SourceItem.Manager))
                {
                    relations.Add(new Relation()
                    {
                        Person = SourceItem.Manager,
                        Type = "manager",
                        FormattedType = "Manager",
                    });

                    Contact.Relations = relations;
                }
                if (!String.IsNullOrEmpty(SourceItem.AssistantName))
                {
                    relations.Add(new Relation()
                    {
                        Person = SourceItem.AssistantName,
                        Type = "assistant",
                        FormattedType = "Assistant",
                    });

                    Contact.Relations = relations;
                }
                if (!String.IsNullOrEmpty(SourceItem.SpouseName))
                {
                    relations.Add(new Relation()
                    {
                        Person = SourceItem.SpouseName,
                        Type = "spouse",
                        FormattedType = "Spouse",
                    });

                    Contact.Relations = relations;
                }

                if (SourceItem.Children != null)
                {
                    foreach (var children in SourceItem.Children)
                    {
                        relations.Add(new Relation()
                        {
                            Person = children,
                            Type = "child",
                            FormattedType = "Child",
                        });

                        Contact.Relations = relations;
                    }
                }

                List<UserDefined> userDefineds = new List<UserDefined>();
                // YomiCompanyName has no dedicated People field, so it is stored as a user-defined
                // pair under its own name as the key.
                if (!String.IsNullOrEmpty(SourceItem.YomiCompanyName))
                {
                    userDefineds.Add(new UserDefined()
                    {
                        Key = "YomiCompanyName",
                        Value = SourceItem.YomiCompanyName
                    });

                    Contact.UserDefined = userDefineds;
                }

                List<Url> urls = new List<Url>();
                // Only the business home page is copied. The check is for null, not empty, so an
                // empty string still adds a URL entry.
                if (SourceItem.BusinessHomePage != null)
                {
                    urls.Add(new Url()
                    {
                        FormattedType = "Work",
                        Value = SourceItem.BusinessHomePage,
                        Type = "work",
                    });

                    Contact.Urls = urls;
                }

                // Group membership comes from the mapped contact folder. If the folder is
                // unmapped, ContactGroupResourceName is null.
                if (!string.IsNullOrEmpty(SourceItem.ParentFolderId))
                {
                    // The mapping found by ParentFolderId supplies the contact group resource
                    // name. The Membership is added even when the lookup yields null.
                    String DestinationCategoryID = converterParam.Folders.FirstOrDefault(lbl => lbl.SourceID == SourceItem.ParentFolderId)?.DestinationID;

                    List<Membership> memberships = new List<Membership>();
                    memberships.Add(new Membership()
                    {
                        ContactGroupMembership = new ContactGroupMembership()
                        {
                            ContactGroupResourceName = DestinationCategoryID
                        }
                    });

                    Contact.Memberships = memberships;
                }

                List<PhoneNumber> phoneNumbers = new List<PhoneNumber>();
                // Numbers are added in this order: every business number, then every home number,
                // then the mobile number.
                if (SourceItem.BusinessPhones != null && SourceItem.BusinessPhones.Count() > 0)
                {
                    foreach (var number in SourceItem.BusinessPhones)
                    {
                        phoneNumbers.Add(new PhoneNumber()
                        {
                            Value = number,
                            FormattedType = "Work",
                            Type = "work"
                        });

                        Contact.PhoneNumbers = phoneNumbers;
                    }

                }

                if (SourceItem.HomePhones != null && SourceItem.HomePhones.Count() > 0)
                {
                    foreach (var number in SourceItem.HomePhones)
                    {
                        phoneNumbers.Add(new PhoneNumber()
                        {
                            Value = number,
                            FormattedType = "Home",
                            Type = "home"
                        });

                        Contact.PhoneNumbers = phoneNumbers;
                    }

                }

                if (!String.IsNullOrEmpty(SourceItem.MobilePhone))
                {
                    phoneNumbers.Add(new PhoneNumber()
                    {
                        Value = SourceItem.MobilePhone,
                        FormattedType = "Mobile",
                        Type = "mobile"
                    });
                    Contact.PhoneNumbers = phoneNumbers;
                }



                List<Address> Addresses = new List<Address>();
                // Business, home and other addresses are appended in that order. CountryOrRegion
                // maps to Country, Street to StreetAddress and State to Region.
                if (SourceItem.BusinessAddress != null)
                {
                    Addresses.Add(new Address()
                    {
                        City = SourceItem.BusinessAddress.City,
                        Country = SourceItem.BusinessAddress.CountryOrRegion,
                        PostalCode = SourceItem.BusinessAddress.PostalCode,
                        StreetAddress = SourceItem.BusinessAddress.Street,
                        Region = SourceItem.BusinessAddress.State,
                        Type = "work",
                        FormattedType = "Work",
                    });

                    Contact.Addresses = Addresses;

                }

                if (SourceItem.HomeAddress != null)
                {
                    Addresses.Add(new Address()
                    {
                        City = SourceItem.HomeAddress.City,
                        Country = SourceItem.HomeAddress.CountryOrRegion,
                        PostalCode = SourceItem.HomeAddress.PostalCode,
                        StreetAddress = SourceItem.HomeAddress.Street,
                        Region = SourceItem.HomeAddress.State,
                        Type = "home",
                        FormattedType = "Home",
                    });

                    Contact.Addresses = Addresses;

                }

                if (SourceItem.OtherAddress != null)
                {
                    Addresses.Add(new Address()
                    {
                        City = SourceItem.OtherAddress.City,
                        Country = SourceItem.OtherAddress.CountryOrRegion,
                        PostalCode = SourceItem.OtherAddress.PostalCode,
                        StreetAddress = SourceItem.OtherAddress.Street,
                        Region = SourceItem.OtherAddress.State,
                        Type = "other",
                        FormattedType = "Other",
                    });

                    Contact.Addresses = Addresses;

                }

                List<Nickname> nickNames = new List<Nickname>();

                // This entry is added even when NickName is null, so Nicknames always has exactly
                // one entry.
                nickNames.Add(new Nickname()
                {
                    Value = SourceItem.NickName
                });

                Contact.Nicknames = nickNames;


                if (SourceItem.Birthday.HasValue)
                {
                    List<Birthday> birthdays = new List<Birthday>();
                    // Only the calendar date is kept. Day, month and year come from the
                    // DateTimeOffset's own offset, with no UTC shift.
                    DateTime dateTime = SourceItem.Birthday.Value.DateTime;
                    birthdays.Add(new Birthday()
                    {
                        Date = new Date()
                        {
                            Day = dateTime.Day,
                            Month = dateTime.Month,
                            Year = dateTime.Year
                        }
                    });

                    Contact.Birthdays = birthdays;
                }

                // A null value skips the biography, but an empty string still creates one.
                if (SourceItem.PersonalNotes != null)
                {
                    List<Biography> biographies = new List<Biography>();
                    biographies.Add(new Biography()
                    {
                        Value = SourceItem.PersonalNotes
                    });
                    Contact.Biographies = biographies;
                }
                // Photobytes travels beside the Person rather than inside it. ParentItemID stays
                // the source value, not the mapped group.
                destinationContactItem = new ContactItem(converterParam.DestinationEmailID, Contact)
                {
                    IsPartialData = ContactItem.IsPartialData,
                    ItemDateTime = ContactItem.ItemDateTime,
                    ItemID = ContactItem.ItemID,
                    ItemName = ContactItem.ItemName,
                    ParentItemID = ContactItem.ParentItemID,
                    Path = ContactItem.Path,
                    Photobytes = ContactItem.Photobytes
                };
            }
            catch (Exception exp)
            {
                // Every failure is wrapped as ERROR_CONTACT_NOT_CONVERTED, so callers see one
                // error code for the contact.
                throw new ConvertException("Error convert contact item", new Error(ErrorCode.ERROR_CONTACT_NOT_CONVERTED, exp));
            }
            return destinationContactItem;
        }

        /// <summary>
        /// Converts a Microsoft calendatItem to Google calendatItem
        /// </summary>
        /// <param name="soucrecalendatItem">Microsoft calendatItem</param>
        /// <returns>Google calendatItem</returns>
        public override CalendarItem Convert(CalendarItem soucrecalendatItem, ConverterParam converterParam)
        {
            // Builds a Google Calendar event from a Graph Event in three stages: the "UTC-09" zone
            // rewrite applied to the source event, the field mapping inside the inner try, and a
            // COUNT patch on the recurrence rule. A failure in any stage is reported as
            // ERROR_CALENDER_NOT_CONVERTED. A failure in the mapping stage is wrapped by the inner
            // catch and then wrapped again by the outer one.
            CalendarItem destinationCalendarItem = null;
            try
            {

                // The "UTC-09" zone name is rewritten through Helper before any zone lookup. The
                // same rewrite is applied to End.TimeZone below.
                if ((soucrecalendatItem.Item as Microsoft.Graph.Event).OriginalStartTimeZone == "UTC-09")
                {
                    (soucrecalendatItem.Item as Microsoft.Graph.Event).OriginalStartTimeZone = Helper.SystemTimeZoneToOslonTimeZoneName((soucrecalendatItem.Item as Microsoft.Graph.Event).OriginalStartTimeZone);
                }

                // Only End.TimeZone is rewritten here. Start's zone is read later from
                // OriginalStartTimeZone, and OriginalEndTimeZone is not rewritten.
                if ((soucrecalendatItem.Item as Microsoft.Graph.Event).End.TimeZone == "UTC-09")
                {
                    (soucrecalendatItem.Item as Microsoft.Graph.Event).End.TimeZone = Helper.SystemTimeZoneToOslonTimeZoneName((soucrecalendatItem.Item as Microsoft.Graph.Event).End.TimeZone);
                }

                try
                {
                    // A direct cast, so an Item that is not a Graph Event throws inside the inner
                    // try.
                    var sourceItem = (Microsoft.Graph.Event)soucrecalendatItem.Item;

                    var googleCal = new global::Google.Apis.Calendar.v3.Data.Event();

                    // GetRecurrence supplies a single rule string. The COUNT step at the end of
                    // the method reads this first element and may replace it.
                    if (sourceItem.Recurrence != null)
                    {
                        if (googleCal.Recurrence == null)
                            googleCal.Recurrence = new List<string>();

                        googleCal.Recurrence.Add(GetRecurrence(sourceItem));
                    }

                    if (sourceItem.Attendees != null && sourceItem.Attendees.Count() > 0)
                    {
                        if (googleCal.Attendees == null)
                            googleCal.Attendees = new List<EventAttendee>();

                        foreach (var attendees in sourceItem.Attendees)
                        {
                            // The attendee address is first passed through resource or group
                            // mapping. If that gives nothing, the raw address is used.
                            var email = attendees.EmailAddress != null ? GetMappingResourceEmail(attendees.EmailAddress?.Address, converterParam.ModuleSettings.Calendar.UseGroupMapping) : null;
                            if (string.IsNullOrEmpty(email) || string.IsNullOrWhiteSpace(email))
                            {
                                email = attendees.EmailAddress?.Address;
                            }
                            EventAttendee item = new EventAttendee
                            {
                                Email = email
                            };
                            item.DisplayName = attendees.EmailAddress?.Name;
                            // The attendee type sets the Optional and Resource flags, so a
                            // Required attendee gets both as false.
                            item.Optional = new bool?(attendees.Type == AttendeeType.Optional);
                            item.Resource = new bool?(attendees.Type == AttendeeType.Resource);
                            var attendee = item;
                            // If there is no Status or no Response, the attendee keeps a null
                            // ResponseStatus.
                            if (attendees.Status != null)
                            {
                                if (attendees.Status.Response.HasValue)
                                {
                                    if (attendees.Status.Response.HasValue)
                                    {
                                        if (attendees.Status.Response.HasValue)
                                        {
                                            // Graph responses map to Google statuses. None and
                                            // NotResponded both become needsAction, and Organizer
                                            // leaves the status unset.
                                            switch (attendees.Status.Response.Value)
                                            {
                                                case ResponseType.Accepted:
                                                    attendee.ResponseStatus = "accepted";
                                                    break;
                                                case ResponseType.Declined:
                                                    attendee.ResponseStatus = "declined";
                                                    break;
                                                case ResponseType.None:
                                                case ResponseType.NotResponded:
                                                    attendee.ResponseStatus = "needsAction";
                                                    break;
                                                case ResponseType.TentativelyAccepted:
                                                    attendee.ResponseStatus = "tentative";
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }

                            googleCal.Attendees.Add(attendee);
                        }
                    }

                    // The base helper receives the event by reference. Fields set after this call,
                    // such as HangoutLink, overwrite whatever it put there.
                    CreateMeetingLink(ref googleCal);

                    // Body content is copied as stored, whether HTML or text. A null Body gives a
                    // null description.
                    googleCal.Description = sourceItem.Body?.Content;

                    // Private, Confidential and Personal all become private and Normal becomes
                    // public. A null sensitivity leaves Visibility at the calendar default.
                    if (sourceItem.Sensitivity == Sensitivity.Private || sourceItem.Sensitivity == Sensitivity.Confidential || sourceItem.Sensitivity == Sensitivity.Personal)
                        googleCal.Visibility = "private";
                    else if (sourceItem.Sensitivity == Sensitivity.Normal)
                        googleCal.Visibility = "public";

                    // Only an explicit true marks the event cancelled. False or null leaves Status
                    // unset.
                    if (sourceItem.IsCancelled.HasValue && sourceItem.IsCancelled.Value == true)
                        googleCal.Status = "cancelled";

                    // A reminder is copied only when it is on and has a minutes value. It replaces
                    // the defaults with one popup override.
                    if (sourceItem.IsReminderOn.HasValue && sourceItem.IsReminderOn.Value == true && sourceItem.ReminderMinutesBeforeStart.HasValue)
                    {
                        if (googleCal.Reminders == null)
                            googleCal.Reminders = new global::Google.Apis.Calendar.v3.Data.Event.RemindersData();
                        if (googleCal.Reminders.Overrides == null)
                            googleCal.Reminders.Overrides = new List<EventReminder>();

                        var item = new EventReminder
                        {
                            Minutes = sourceItem.ReminderMinutesBeforeStart,
                            Method = "popup"
                        };

                        googleCal.Reminders.UseDefault = false;
                        googleCal.Reminders.Overrides.Add(item);
                    }

                    // The address parts are joined in the order street, city, state, country,
                    // postal code. The room's display name is used only when there is no
                    // structured address.
                    if (sourceItem.Location != null)
                    {
                        if (sourceItem.Location.Address != null)
                        {
                            // For example, Street "1 Main", City "Town" and CountryOrRegion "X"
                            // give "1 Main, Town, X". With no street the text starts with a space,
                            // as in " Town,", because += on a null Location appends to empty text.
                            if (!string.IsNullOrEmpty(sourceItem.Location.Address.Street))
                                googleCal.Location = sourceItem.Location.Address.Street + ",";

                            if (!string.IsNullOrEmpty(sourceItem.Location.Address.City))
                                googleCal.Location += " " + sourceItem.Location.Address.City + ",";

                            if (!string.IsNullOrEmpty(sourceItem.Location.Address.State))
                                googleCal.Location += " " + sourceItem.Location.Address.State + ",";

                            if (!string.IsNullOrEmpty(sourceItem.Location.Address.CountryOrRegion))
                                googleCal.Location += " " + sourceItem.Location.Address.CountryOrRegion;

                            if (!string.IsNullOrEmpty(sourceItem.Location.Address.PostalCode))
                                googleCal.Location += " " + sourceItem.Location.Address.PostalCode;
                        }

                        // The room's mailbox address is appended after any address text. It is
                        // preceded by " LocationEmailAddress : " when some text is already there.
                        if (sourceItem.Location.LocationEmailAddress != null)
                        {
                            if (!string.IsNullOrEmpty(googleCal.Location))
                                googleCal.Location += " LocationEmailAddress : ";

                            googleCal.Location += " " + sourceItem.Location.LocationEmailAddress;
                        }

                        if (sourceItem.Location.Address == null && !string.IsNullOrEmpty(sourceItem.Location.DisplayName))
                            googleCal.Location += " " + sourceItem.Location.DisplayName;
                    }

                    // Start keeps the source wall-clock text unchanged, and only its zone name is
                    // translated. A name containing "/" is taken as IANA already. Any other name
                    // is treated as a Windows zone and converted by TZConvert, with Etc/UTC
                    // rewritten to Etc/GMT.
                    googleCal.Start = new global::Google.Apis.Calendar.v3.Data.EventDateTime
                    {
                        DateTimeRaw = sourceItem.Start.DateTime,
                        TimeZone = sourceItem.OriginalStartTimeZone.Contains("/")
                                                ? sourceItem.OriginalStartTimeZone
                                                : TimeZoneConverter.TZConvert.WindowsToIana(sourceItem.OriginalStartTimeZone, "001").Replace("Etc/UTC", "Etc/GMT")
                    };

                    if (sourceItem.End != null)
                    {
                        // The End time is parsed, taken to UTC through End.TimeZone, then shown in
                        // OriginalEndTimeZone. The Google End carries that wall-clock text and an
                        // IANA zone, so the stored end matches the zone named in TimeZone.
                        DateTime sourcedatetime = DateTime.MinValue;
                        // A "UTC" end is parsed with AdjustToUniversal and its kind reset to
                        // Unspecified. TimeZoneInfo.ConvertTimeToUtc throws when given a Utc-kind
                        // DateTime with a zone other than TimeZoneInfo.Utc.
                        if (sourceItem.End.TimeZone != "UTC")
                        {
                            sourcedatetime = DateTime.Parse(sourceItem.End.DateTime);
                        }
                        else
                        {
                            sourcedatetime = DateTime.Parse(sourceItem.End.DateTime, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                            sourcedatetime = DateTime.SpecifyKind(sourcedatetime, DateTimeKind.Unspecified);
                        }

                        // The string from GetTimeZone goes to FindSystemTimeZoneById, which throws
                        // TimeZoneNotFoundException for an id the system does not know. For
                        // example, an end of 10:00 in a zone at UTC+1 becomes 09:00 UTC, and with
                        // an original end zone at UTC-5 the text written is 04:00.
                        TimeZoneInfo SourceTimeZone = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZone(sourceItem.End.TimeZone));
                        var sourceUTC = TimeZoneInfo.ConvertTimeToUtc(sourcedatetime, SourceTimeZone);
                        TimeZoneInfo standardTimeZone = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZone(sourceItem.OriginalEndTimeZone));
                        var GMTDATETIME = TimeZoneInfo.ConvertTime(sourceUTC, standardTimeZone);
                        // The fallback to OriginalStartTimeZone affects only the zone name written
                        // on End. The conversion above has already used OriginalEndTimeZone as it
                        // was.
                        var originalEndTimeZone = !string.IsNullOrEmpty(sourceItem.OriginalEndTimeZone) ? sourceItem.OriginalEndTimeZone : sourceItem.OriginalStartTimeZone;
                        googleCal.End = new global::Google.Apis.Calendar.v3.Data.EventDateTime
                        {
                            // The custom format carries no offset, so the time is read in the
                            // TimeZone given beside it. The literal T separates the date from the
                            // time.
                            DateTimeRaw = GMTDATETIME.ToString("yyyy-MM-ddTHH:mm:ss"),
                            TimeZone = originalEndTimeZone.Contains("/")
                                                ? originalEndTimeZone
                                                : TimeZoneConverter.TZConvert.WindowsToIana(originalEndTimeZone, "001").Replace("Etc/UTC", "Etc/GMT")
                        };
                    }

                    // Runs after Start and End are built, because the date-only values are read
                    // from their DateTime. If End was never set because sourceItem.End was null,
                    // googleCal.End is null here.
                    if (sourceItem.IsAllDay.HasValue && sourceItem.IsAllDay.Value)
                    {
                        // The dates are read back through the DateTime property from the raw texts
                        // just stored. Start therefore uses the source wall clock, and End uses
                        // the converted one.
                        googleCal.Start = new global::Google.Apis.Calendar.v3.Data.EventDateTime
                        {
                            Date = googleCal.Start.DateTime.Value.ToString("yyyy-MM-dd")
                        };
                        googleCal.End = new global::Google.Apis.Calendar.v3.Data.EventDateTime
                        {
                            Date = googleCal.End.DateTime.Value.ToString("yyyy-MM-dd")
                        };
                    }

                    if (sourceItem.Organizer != null && sourceItem.Organizer.EmailAddress != null)
                    {
                        if (googleCal.Organizer == null)
                            googleCal.Organizer = new global::Google.Apis.Calendar.v3.Data.Event.OrganizerData();

                        // The organizer email is the mapped destination of the event's calendar
                        // folder, not the source organizer. It also becomes the result's
                        // ParentItemID.
                        googleCal.Organizer.Email = converterParam.Folders.FirstOrDefault(f => f.SourceID == soucrecalendatItem.ParentItemID)?.DestinationID;
                    }

                    // OnlineMeetingUrl replaces any HangoutLink set earlier, including one set by
                    // CreateMeetingLink, and a null URL clears it.
                    googleCal.HangoutLink = sourceItem.OnlineMeetingUrl;
                    googleCal.Summary = sourceItem.Subject;
                    // Only Free and Busy are mapped. Any other ShowAs value leaves Transparency
                    // unset.
                    if (sourceItem.ShowAs != null)
                    {
                        if (sourceItem.ShowAs == FreeBusyStatus.Free)
                        {
                            googleCal.Transparency = "transparent";
                        }
                        if (sourceItem.ShowAs == FreeBusyStatus.Busy)
                        {
                            googleCal.Transparency = "opaque";
                        }
                    }

                    // A new event never has an ICalUID, so every conversion creates a fresh
                    // GUID-based UID. Converting the same source twice gives two distinct UIDs.
                    if (googleCal.ICalUID == null)
                    {
                        googleCal.ICalUID = Guid.NewGuid() + "@google.com";
                    }

                    // HasAttachments and Attachments pass through beside the event. ParentItemID
                    // is the mapped calendar id, or null when there is no organizer or no mapping.
                    destinationCalendarItem = new CalendarItem(converterParam.DestinationEmailID, googleCal)
                    {
                        ParentItemID = googleCal.Organizer?.Email,
                        HasAttachments = soucrecalendatItem.HasAttachments,
                        IsPartialData = soucrecalendatItem.IsPartialData,
                        ItemDateTime = soucrecalendatItem.ItemDateTime,
                        ItemID = soucrecalendatItem.ItemID,
                        ItemName = soucrecalendatItem.ItemName,
                        Path = soucrecalendatItem.Path,
                        Attachments = soucrecalendatItem.Attachments
                    };
                }
                catch (Exception exp)
                {
                    throw new ConvertException("Error convert calendar item", new Error(ErrorCode.ERROR_CALENDER_NOT_CONVERTED, exp));
                }

                //Events limited to a number of occurrences need the COUNT rule to sync : Start
                if (((Microsoft.Graph.Event)soucrecalendatItem.Item).Recurrence?.Range.Type == RecurrenceRangeType.Numbered &&
                    ((global::Google.Apis.Calendar.v3.Data.Event)destinationCalendarItem.Item).Recurrence[0].Contains("COUNT") == false)
                {
                    // For example, a first rule "RRULE:FREQ=DAILY" with NumberOfOccurrences 5
                    // becomes "RRULE:FREQ=DAILY;COUNT=5", which replaces the whole list. This step
                    // runs outside the inner try, so its failures are wrapped only once, by the
                    // outer catch.
                    StringBuilder destinationrecurrence = new StringBuilder($"{((global::Google.Apis.Calendar.v3.Data.Event)destinationCalendarItem.Item).Recurrence[0]}");
                    destinationrecurrence.Append($";COUNT={(((Microsoft.Graph.Event)soucrecalendatItem.Item).Recurrence.Range.NumberOfOccurrences)}");
                    ((global::Google.Apis.Calendar.v3.Data.Event)destinationCalendarItem.Item).Recurrence.Clear();
                    ((global::Google.Apis.Calendar.v3.Data.Event)destinationCalendarItem.Item).Recurrence.Add(destinationrecurrence.ToString());
                }
                //Events limited to a number of occurrences need the COUNT rule to sync : End
            }
            catch (Exception exp)
            {
                // Catches the inner ConvertException and wraps it a second time. It also catches
                // failures from the zone rewrite and the COUNT step.
                throw new ConvertException("Error convert Calendar item", new Error(ErrorCode.ERROR_CALENDER_NOT_CONVERTED, exp));
            }

            return destinationCalendarItem;
        }

        /// <summary>
        /// Converts a Microsoft EmailItem to Google EmailItem
        /// </summary>
        /// <param name="SourceEmailItem">Microsoft EmailItem</param>
        /// <returns>Google EmailItem</returns>

        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            // Builds a Gmail message whose Raw is the item's MIME content and whose labels come
            // from the folder mapping, read state, flag and importance. It returns null rather
            // than throwing when the folder has no mapping. MimeContent must already be loaded on
            // the EWS item, because only the property is read here.
            EmailItem destinationEmailItem = null;
            Item SourceEmail = null;
            try
            {
                // Only '=' is trimmed, which is the base64 padding character.
                char[] trimChars = new char[] { '=' };
                // Post items and email messages are both read as EWS Items. Any other type fails
                // the cast and is reported as a ConvertException.
                if (SourceEmailItem.Item.GetType().Name.ToLower() == "postitem")
                {
                    SourceEmail = (Microsoft.Exchange.WebServices.Data.PostItem)SourceEmailItem.Item;
                }
                else
                {
                    SourceEmail = (Microsoft.Exchange.WebServices.Data.EmailMessage)SourceEmailItem.Item;
                }
                // LabelIds starts empty and keeps insertion order: folder label, UNREAD, archive
                // label, IMPORTANT, then the low-priority label.
                var message = new global::Google.Apis.Gmail.v1.Data.Message { LabelIds = new List<string>() };
                // The message's first label is its mapped folder. If the folder has no mapping,
                // the method returns null and the message is not converted.
                var DestinationLabelID = converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceEmailItem.ParentItemID)?.DestinationID;
                if (!string.IsNullOrEmpty(DestinationLabelID))
                {
                    message.LabelIds.Add(DestinationLabelID);
                }
                else
                {
                    // Returns before any label or Raw work, so an unmapped folder raises no
                    // ConvertException.
                    return destinationEmailItem;
                }
                // Unread messages get Gmail's UNREAD system label, and read messages get no read
                // marker.
                if (!SourceEmailItem.IsRead)
                {
                    message.LabelIds.Add("UNREAD");
                }
                // Messages in the Archive folder also get the label registered under the SourceID
                // "Email_ArchiveEmail". The lookup can add null when no such label exists.
                if (!string.IsNullOrEmpty(DestinationLabelID) && DestinationLabelID == "CATEGORY_PERSONAL")
                {
                    String LabelID = converterParam.Folders.FirstOrDefault(f => f.SourceID == EmailLabelMappings[DestinationLabelID])?.DestinationID;
                    message.LabelIds.Add(LabelID);
                }

                // A flagged message or one with High importance is labelled IMPORTANT. Low
                // importance adds the label registered under "Email_LowPriorityEmail".
                if ((SourceEmail.Flag != null && SourceEmail.Flag.FlagStatus == ItemFlagStatus.Flagged) || SourceEmail.Importance == Microsoft.Exchange.WebServices.Data.Importance.High)
                {
                    message.LabelIds.Add("IMPORTANT");
                }

                // Importance.Low.ToString() is "Low", which is a key of EmailLabelMappings. As in
                // the archive case, the lookup can add null.
                if (SourceEmail.Importance == Microsoft.Exchange.WebServices.Data.Importance.Low)
                {
                    var SourceLabelID = converterParam.Folders.FirstOrDefault(f => f.SourceID == EmailLabelMappings[SourceEmail.Importance.ToString()])?.DestinationID;
                    message.LabelIds.Add(SourceLabelID);
                }

                // Messages of any size get URL-safe base64: trailing '=' padding removed, '+'
                // becomes '-' and '/' becomes '_'.
                message.Raw = System.Convert.ToBase64String(SourceEmail.MimeContent.Content).TrimEnd(trimChars).Replace('+', '-').Replace('/', '_');

                // Only ItemID, ThreadID, ItemDateTime and SizeEstimate are copied onto the
                // wrapper. The labels and content live in the message itself.
                destinationEmailItem = new EmailItem(converterParam.DestinationEmailID, message)
                {
                    ItemID = SourceEmailItem.ItemID,
                    ThreadID = SourceEmailItem.ThreadID,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    SizeEstimate = SourceEmailItem.SizeEstimate
                };

            }
            catch (Exception exp)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.ERROR_EMAIL_NOT_CONVERTED, exp));
            }
            return destinationEmailItem;

        }

        /// <summary>
        /// Converts a Microsoft folderItem to Google folderItem
        /// </summary>
        /// <param name="SourceFolderItem">Microsoft folderItem</param>
        /// <returns>Google folderItem</returns>
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            // Dispatches on FolderType. Any other folder type matches no case, and the method
            // returns null. Each case produces a FolderItem whose Item is a Label, a
            // CalendarListEntry, a ContactGroup or a Drive folder File.
            FolderItem destinationFolderItem = null;
            try
            {
                switch (SourceFolderItem.FolderType)
                {
                    case FolderType.Email:
                        // The casts below need base.Convert to return a Label item. Any other type
                        // throws and is reported as ERROR_FOLDER_NOT_CONVERTED.
                        destinationFolderItem = base.Convert(SourceFolderItem, ConverterParam);

                        // A top-level label whose lower-cased name matches a Gmail reserved name
                        // gets a "_" prefix, so "Starred" becomes "_Starred". Folder-to-label
                        // mapping runs only after this step.
                        if (destinationFolderItem.ParentItemID == null && GsuitFolderCollection.Contains(((Label)destinationFolderItem.Item).Name.ToLower()))
                        {
                            ((Label)destinationFolderItem.Item).Name = "_" + ((Label)destinationFolderItem.Item).Name;
                        }

                        // Known Outlook folders are renamed to Gmail system labels, and the label
                        // Id is set to the new name. "Archive" becomes CATEGORY_PERSONAL as a
                        // system label. "Outbox" stays a user label named "Outlook Outbox".
                        if (EmailFolderMappings.Keys.Contains(((Label)destinationFolderItem.Item).Name))
                        {
                            switch (((Label)destinationFolderItem.Item).Name)
                            {
                                case ("Archive"):
                                    ((Label)destinationFolderItem.Item).Name = EmailFolderMappings["Archive"];
                                    ((Label)destinationFolderItem.Item).Type = "system";
                                    break;
                                case ("Outbox"):
                                    ((Label)destinationFolderItem.Item).Name = EmailFolderMappings["Outbox"];
                                    ((Label)destinationFolderItem.Item).Type = "user";
                                    break;
                                default:
                                    ((Label)destinationFolderItem.Item).Name = EmailFolderMappings[((Label)destinationFolderItem.Item).Name];
                                    ((Label)destinationFolderItem.Item).Type = "system";
                                    break;
                            }
                            ((Label)destinationFolderItem.Item).Id = ((Label)destinationFolderItem.Item).Name;
                        }

                        // Counts folders already mapped with the same name under the same parent.
                        // If there is any match, Helper adds a counter to the name so sibling
                        // labels stay distinct.
                        int count = ConverterParam.Folders.Where(f => f.DestinationName == ((Label)destinationFolderItem.Item).Name && f.DestinationParentID == destinationFolderItem.ParentItemID).Count();
                        if (count > 0)
                        {
                            ((Label)destinationFolderItem.Item).Name = Helper.PrepareFileFolderNameWithCounter(((Label)destinationFolderItem.Item).Name, count);
                        }
                        break;

                    case FolderType.Calendar:
                    case FolderType.Events:
                        // Summary is overwritten with the destination item's ItemName, so the
                        // calendar's title follows that name. The primary check below compares it
                        // with the literal "Calendar".
                        destinationFolderItem = base.Convert(SourceFolderItem, ConverterParam);

                        ((CalendarListEntry)destinationFolderItem.Item).Summary = destinationFolderItem.ItemName;
                        // The first folder named "Calendar" is made the user's primary calendar,
                        // with its Id set to the destination email. This happens only while no
                        // folder with SourceName "Calendar" is registered yet.
                        if (ConverterParam.Folders.Where(f => f.SourceName == "Calendar").Count() == 0 && ((CalendarListEntry)destinationFolderItem.Item).Summary == "Calendar")
                        {
                            ((CalendarListEntry)destinationFolderItem.Item).Id = ConverterParam.DestinationEmailID;
                            ((CalendarListEntry)destinationFolderItem.Item).Primary = true;
                        }
                        break;
                    case FolderType.Contacts:

                        // For example, "Family" becomes "System Group: Family". Matching is
                        // case-sensitive, so "family" keeps its own name.
                        string strValue = SourceFolderItem.ItemName;
                        // Only the built-in group names get the "System Group: " prefix.
                        // "Contacts" becomes "System Group: My Contacts". All other groups keep
                        // their own name.
                        if (GsuitContactFolderCollection.Contains(strValue))
                        {
                            if (string.Equals(strValue, "Contacts"))
                            {
                                strValue = "My Contacts";
                            }
                            strValue = "System Group: " + strValue;
                        }

                        ContactGroup Contact = new ContactGroup()
                        {
                            Name = strValue,
                        };
                        // Every contact group gets ParentItemID "ROOT", whatever the source parent
                        // was, so contact groups are not nested.
                        destinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, Contact)
                        {
                            FolderType = SourceFolderItem.FolderType,
                            IsPartialData = SourceFolderItem.IsPartialData,
                            IsRootFolder = SourceFolderItem.IsRootFolder,
                            ItemID = SourceFolderItem.ItemID,
                            ItemName = strValue,
                            ParentItemID = "ROOT",
                            Path = SourceFolderItem.Path,
                            ItemDateTime = SourceFolderItem.ItemDateTime
                        };
                        break;


                    // A root folder is renamed to the user's email on the source item itself, so
                    // later reads of SourceFolderItem.ItemName also see the email.
                    case FolderType.OneDrive:

                        //check for root folder
                        if (SourceFolderItem.IsRootFolder)
                            SourceFolderItem.ItemName = SourceFolderItem.UserEmailID;

                        // This MIME type marks a Drive folder. Both timestamps must be set,
                        // because casting a null nullable DateTime throws
                        // InvalidOperationException.
                        var file = new File
                        {
                            Name = SourceFolderItem.ItemName,
                            MimeType = "application/vnd.google-apps.folder",
                            CreatedTime = (DateTime)SourceFolderItem.ItemCreatedDateTime,
                            ModifiedTime = (DateTime)SourceFolderItem.ItemDateTime,
                        };

                        // An unmapped parent leaves Parents null, and ParentItemID becomes null
                        // through the ?. access.
                        if (ConverterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID) == null)
                        {
                            file.Parents = null;
                        }
                        else
                        {
                            file.Parents = new List<string>
                            {
                                ConverterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID)?.DestinationID
                            };
                            // As for documents, the "ROOT" marker becomes Drive's "root" alias.
                            if (file.Parents[0] == "ROOT")
                            {
                                file.Parents[0] = "root";
                            }
                        }

                        // ParentItemID follows the Drive parent, so it is "root", a mapped folder
                        // id, or null.
                        destinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, file)
                        {
                            FolderType = SourceFolderItem.FolderType,
                            IsPartialData = SourceFolderItem.IsPartialData,
                            IsRootFolder = SourceFolderItem.IsRootFolder,
                            ItemDateTime = SourceFolderItem.ItemDateTime,
                            ItemID = SourceFolderItem.ItemID,
                            ItemName = SourceFolderItem.ItemName,
                            ParentItemID = file.Parents?[0],
                            Path = SourceFolderItem.Path,
                            SizeEstimate = SourceFolderItem.SizeEstimate
                        };

                        break;
                }

            }
            catch (Exception SysEx)
            {
                // All folder types share this single error code.
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ERROR_FOLDER_NOT_CONVERTED, SysEx));
            }
            return destinationFolderItem;
        }
    }
}
