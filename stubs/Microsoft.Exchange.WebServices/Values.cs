// Stand-in for Exchange Web Services: the value types that item properties hold. They are plain
// classes that System.Text.Json writes to and reads from the item files (see MailboxStore.cs).
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class MimeContent
    {
        public MimeContent()
        {
        }

        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; set; }

        public byte[] Content { get; set; }
    }

    public sealed class MessageBody
    {
        public BodyType BodyType { get; set; }

        public string Text { get; set; }
    }

    public sealed class StringList : List<string>
    {
        public StringList()
        {
        }

        public StringList(IEnumerable<string> strings) : base(strings)
        {
        }
    }

    public sealed class Flag
    {
        public ItemFlagStatus FlagStatus { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }
    }

    public class EmailAddress
    {
        public EmailAddress()
        {
        }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Name { get; set; }

        public string Address { get; set; }

        public static implicit operator EmailAddress(string smtpAddress)
        {
            return new EmailAddress(smtpAddress);
        }
    }

    public sealed class Attendee : EmailAddress
    {
    }

    public sealed class AttendeeCollection : List<Attendee>
    {
    }

    public sealed class PhysicalAddressEntry
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string CountryOrRegion { get; set; }
    }

    /// <summary>
    /// A keyed set of a contact's entries; reading a key that is not there gives null. In a file
    /// it is a JSON object by key name, e.g. "PhoneNumbers": {"MobilePhone": "+1 555 0100"}.
    /// </summary>
    public abstract class DictionaryProperty<TKey, TValue>
    {
        internal Dictionary<TKey, TValue> Entries { get; set; } = new Dictionary<TKey, TValue>();

        public bool Contains(TKey key) => Entries.ContainsKey(key);

        public TValue this[TKey key]
        {
            get => Entries.TryGetValue(key, out var value) ? value : default;
            set
            {
                if (value == null) Entries.Remove(key);
                else Entries[key] = value;
            }
        }
    }

    public sealed class EmailAddressDictionary : DictionaryProperty<EmailAddressKey, EmailAddress>
    {
    }

    public sealed class ImAddressDictionary : DictionaryProperty<ImAddressKey, string>
    {
    }

    public sealed class PhoneNumberDictionary : DictionaryProperty<PhoneNumberKey, string>
    {
    }

    public sealed class PhysicalAddressDictionary : DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry>
    {
    }

    /// <summary>The parts of a contact's name, read from the contact's own properties.</summary>
    public sealed class CompleteName
    {
        internal CompleteName(Contact contact)
        {
            Title = contact.Get<string>(ContactSchema.Title);
            Initials = contact.Get<string>(ContactSchema.Initials);
            YomiGivenName = contact.Get<string>(ContactSchema.PhoneticFirstName);
            YomiSurname = contact.Get<string>(ContactSchema.PhoneticLastName);
        }

        public string Title { get; }

        public string Initials { get; }

        public string YomiGivenName { get; }

        public string YomiSurname { get; }
    }
}
