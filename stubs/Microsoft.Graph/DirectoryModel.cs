// Stand-in for the Microsoft Graph v4 model (the package's client core cannot be had here): the
// directory, Teams, SharePoint and drive classes that the Microsoft 365 provider reads and
// writes, with the members it uses.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Microsoft.Graph
{
    public class DirectoryObject : Entity
    {
    }

    public class PasswordProfile
    {
        public bool? ForceChangePasswordNextSignIn { get; set; }
        public string Password { get; set; }
    }

    public class User : DirectoryObject
    {
        public bool? AccountEnabled { get; set; }
        public IEnumerable<string> BusinessPhones { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string DisplayName { get; set; }
        public string FaxNumber { get; set; }
        public string GivenName { get; set; }
        public string JobTitle { get; set; }
        public string Mail { get; set; }
        public string MailNickname { get; set; }
        public string MobilePhone { get; set; }
        public string OfficeLocation { get; set; }
        public PasswordProfile PasswordProfile { get; set; }
        public string PostalCode { get; set; }
        public string PreferredLanguage { get; set; }
        public IEnumerable<string> ProxyAddresses { get; set; }
        public string State { get; set; }
        public string StreetAddress { get; set; }
        public string Surname { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class Group : DirectoryObject
    {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public IEnumerable<string> GroupTypes { get; set; }
        public string Mail { get; set; }
        public bool? MailEnabled { get; set; }
        public string MailNickname { get; set; }
        public IEnumerable<string> ResourceProvisioningOptions { get; set; }
        public bool? SecurityEnabled { get; set; }
        public string Visibility { get; set; }
    }

    public class Team : Entity
    {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool? IsArchived { get; set; }
        /// <summary>"migration" while the team takes imported messages; cleared by completeMigration.</summary>
        public string TeamCreationMode { get; set; }
        public string WebUrl { get; set; }
    }

    public enum ChannelMembershipType { Standard, Private, UnknownFutureValue, Shared }

    public class Channel : Entity
    {
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public ChannelMembershipType? MembershipType { get; set; }
        public string WebUrl { get; set; }
    }

    public class Identity
    {
        public string DisplayName { get; set; }
        public string Id { get; set; }
    }

    public class IdentitySet
    {
        public Identity User { get; set; }
    }

    public class ChatMessageAttachment
    {
        public string ContentType { get; set; }
        public string ContentUrl { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ChannelIdentity
    {
        public string ChannelId { get; set; }
        public string TeamId { get; set; }
    }

    public class ChatMessage : Entity
    {
        public IEnumerable<ChatMessageAttachment> Attachments { get; set; }
        public ItemBody Body { get; set; }
        public ChannelIdentity ChannelIdentity { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? DeletedDateTime { get; set; }
        public IdentitySet From { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public string ReplyToId { get; set; }
        public string Subject { get; set; }
    }

    public class ConversationMember : Entity
    {
        public string DisplayName { get; set; }
        public IEnumerable<string> Roles { get; set; }
    }

    public class AadUserConversationMember : ConversationMember
    {
        public string Email { get; set; }
        public string UserId { get; set; }
    }

    public class Site : BaseItem
    {
        public string DisplayName { get; set; }
    }

    public class ListInfo
    {
        public bool? Hidden { get; set; }
        /// <summary>"genericList", "documentLibrary", ...</summary>
        public string Template { get; set; }
    }

    public class List : BaseItem
    {
        public string DisplayName { get; set; }
        [JsonPropertyName("list")]
        public ListInfo ListInfo { get; set; }
    }

    public class FieldValueSet
    {
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class ListItem : BaseItem
    {
        public FieldValueSet Fields { get; set; }
    }

    public class Drive : BaseItem
    {
        public string DriveType { get; set; }
    }

    public class Folder
    {
        public int? ChildCount { get; set; }
    }

    public class ItemReference
    {
        public string DriveId { get; set; }
        public string Id { get; set; }
        public string Path { get; set; }
    }

    public class UploadSession
    {
        public DateTimeOffset? ExpirationDateTime { get; set; }
        public IEnumerable<string> NextExpectedRanges { get; set; }
        public string UploadUrl { get; set; }
    }
}
