// Stand-in for Google.Apis.PeopleService.v1, which is not served here. Written from the callers in
// PrinoVex.Web.ExecutionHandler and the Google Workspace provider: the contact data classes they
// read and fill, as plain property bags. PeopleServiceService.cs holds the People calls the
// provider makes.
using System.Collections.Generic;

namespace Google.Apis.PeopleService.v1.Data
{
    /// <summary>A contact.</summary>
    public class Person
    {
        public virtual IList<Address> Addresses { get; set; }
        public virtual IList<Biography> Biographies { get; set; }
        public virtual IList<Birthday> Birthdays { get; set; }
        public virtual IList<EmailAddress> EmailAddresses { get; set; }
        public virtual IList<Event> Events { get; set; }
        public virtual IList<FileAs> FileAses { get; set; }
        public virtual IList<ImClient> ImClients { get; set; }
        public virtual IList<Membership> Memberships { get; set; }
        public virtual IList<Name> Names { get; set; }
        public virtual IList<Nickname> Nicknames { get; set; }
        public virtual IList<Organization> Organizations { get; set; }
        public virtual IList<PhoneNumber> PhoneNumbers { get; set; }
        public virtual IList<Relation> Relations { get; set; }
        /// <summary>"people/" and the contact's id.</summary>
        public virtual string ResourceName { get; set; }
        public virtual IList<SipAddress> SipAddresses { get; set; }
        public virtual IList<Url> Urls { get; set; }
        public virtual IList<UserDefined> UserDefined { get; set; }
    }

    public class Address
    {
        public virtual string City { get; set; }
        public virtual string Country { get; set; }
        public virtual string CountryCode { get; set; }
        public virtual string ExtendedAddress { get; set; }
        public virtual string FormattedType { get; set; }
        public virtual string PoBox { get; set; }
        public virtual string PostalCode { get; set; }
        public virtual string Region { get; set; }
        public virtual string StreetAddress { get; set; }
        public virtual string Type { get; set; }
    }

    public class Biography
    {
        public virtual string Value { get; set; }
    }

    /// <summary>A birthday, as a Date or, when the year or form is unknown, as Text.</summary>
    public class Birthday
    {
        public virtual Date Date { get; set; }
        public virtual string Text { get; set; }
    }

    /// <summary>A contact group (label).</summary>
    public class ContactGroup
    {
        /// <summary>The display name of a system group ("My Contacts"); a user group's is its Name.</summary>
        public virtual string FormattedName { get; set; }
        /// <summary>SYSTEM_CONTACT_GROUP or USER_CONTACT_GROUP.</summary>
        public virtual string GroupType { get; set; }
        public virtual string Name { get; set; }
        /// <summary>"contactGroups/" and the group's id.</summary>
        public virtual string ResourceName { get; set; }
    }

    public class CreateContactGroupRequest
    {
        public virtual ContactGroup ContactGroup { get; set; }
    }

    public class ListConnectionsResponse
    {
        public virtual IList<Person> Connections { get; set; }
        public virtual string NextPageToken { get; set; }
        public virtual int? TotalPeople { get; set; }
    }

    public class ListContactGroupsResponse
    {
        public virtual IList<ContactGroup> ContactGroups { get; set; }
        public virtual string NextPageToken { get; set; }
    }

    public class ContactGroupMembership
    {
        public virtual string ContactGroupResourceName { get; set; }
    }

    /// <summary>A calendar date; a part that is not known is null.</summary>
    public class Date
    {
        public virtual int? Day { get; set; }
        public virtual int? Month { get; set; }
        public virtual int? Year { get; set; }
    }

    public class EmailAddress
    {
        public virtual string DisplayName { get; set; }
        public virtual string FormattedType { get; set; }
        public virtual string Type { get; set; }
        public virtual string Value { get; set; }
    }

    /// <summary>A date of the contact other than the birthday, such as an anniversary.</summary>
    public class Event
    {
        public virtual Date Date { get; set; }
        public virtual string FormattedType { get; set; }
        public virtual string Type { get; set; }
    }

    public class FileAs
    {
        public virtual string Value { get; set; }
    }

    public class ImClient
    {
        public virtual string FormattedProtocol { get; set; }
        public virtual string Protocol { get; set; }
        public virtual string Username { get; set; }
    }

    public class Membership
    {
        public virtual ContactGroupMembership ContactGroupMembership { get; set; }
    }

    public class Name
    {
        public virtual string DisplayName { get; set; }
        public virtual string DisplayNameLastFirst { get; set; }
        public virtual string FamilyName { get; set; }
        public virtual string GivenName { get; set; }
        public virtual string HonorificPrefix { get; set; }
        public virtual string HonorificSuffix { get; set; }
        public virtual string MiddleName { get; set; }
        public virtual string PhoneticFamilyName { get; set; }
        public virtual string PhoneticGivenName { get; set; }
        public virtual string PhoneticMiddleName { get; set; }
    }

    public class Nickname
    {
        public virtual string Value { get; set; }
    }

    public class Organization
    {
        public virtual string Department { get; set; }
        public virtual string JobDescription { get; set; }
        public virtual string Location { get; set; }
        public virtual string Name { get; set; }
        public virtual string Title { get; set; }
    }

    public class PhoneNumber
    {
        public virtual string FormattedType { get; set; }
        public virtual string Type { get; set; }
        public virtual string Value { get; set; }
    }

    public class Relation
    {
        public virtual string FormattedType { get; set; }
        public virtual string Person { get; set; }
        public virtual string Type { get; set; }
    }

    public class SipAddress
    {
        public virtual string FormattedType { get; set; }
        public virtual string Type { get; set; }
        public virtual string Value { get; set; }
    }

    public class Url
    {
        public virtual string FormattedType { get; set; }
        public virtual string Type { get; set; }
        public virtual string Value { get; set; }
    }

    public class UserDefined
    {
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
    }
}
