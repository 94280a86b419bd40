// Stand-in for Exchange Web Services (no EWS package is served, and no Exchange server can be had
// here): the enumerations the code uses, with the members it names. Mailboxes live on disk; see
// MailboxStore.cs.
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>Ordered oldest first, so versions compare with &lt; and &gt;=.</summary>
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP2, Exchange2013, Exchange2013_SP1, Exchange2016 }

    public enum ConnectingIdType { PrincipalName, SmtpAddress }

    public enum WellKnownFolderName { MsgFolderRoot, Calendar, Contacts, DeletedItems, ArchiveRecoverableItemsRoot, ArchiveRecoverableItemsDeletions }

    public enum BasePropertySet { FirstClassProperties }

    public enum BodyType { HTML, Text }

    public enum FolderTraversal { Shallow, Deep }

    public enum OffsetBasePoint { Beginning }

    public enum SortDirection { Ascending }

    public enum LogicalOperator { And, Or }

    public enum DeleteMode { HardDelete }

    public enum SendInvitationsMode { SendToNone }

    public enum MapiPropertyType { Boolean, Integer, String, SystemTime }

    public enum Importance { Low, Normal, High }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum ItemFlagStatus { NotFlagged, Flagged, Complete }

    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }

    public enum DayOfTheWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

    public enum DayOfTheWeekIndex { First, Second, Third, Fourth, Last }

    public enum Month { January = 1, February, March, April, May, June, July, August, September, October, November, December }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum ImAddressKey { ImAddress1, ImAddress2, ImAddress3 }

    public enum PhysicalAddressKey { Business, Home, Other }

    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone,
        HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }

    /// <summary>Only named by a using alias (012 LotusNotesToExchange.cs); nothing uses a value of it.</summary>
    public enum ChoiceType { }

    /// <summary>The errors this stand-in's store reports.</summary>
    public enum ServiceError { ErrorNonExistentMailbox, ErrorInvalidIdMalformed, ErrorFolderNotFound, ErrorItemNotFound, ErrorFolderExists, ErrorInvalidMimeContent, ErrorObjectTypeMismatch }
}
