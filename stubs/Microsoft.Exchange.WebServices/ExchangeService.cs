// Stand-in for Exchange Web Services (no EWS package is served, and no Exchange server can be had
// here): the service object, its credentials and identities, the ids and the exceptions. Nothing
// goes over the network: the service works on the mailbox folders that MailboxStore.cs describes,
// and the mailbox is the impersonated user's (or, without impersonation, the credentials' user's).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        public ExchangeService() : this(ExchangeVersion.Exchange2016, TimeZoneInfo.Local)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            RequestedServerVersion = requestedServerVersion;
            TimeZone = timeZone ?? TimeZoneInfo.Local;
        }

        internal ExchangeVersion RequestedServerVersion { get; }

        /// <summary>Times given without a zone (DateTimeKind.Unspecified) are read in this zone.</summary>
        internal TimeZoneInfo TimeZone { get; }

        /// <summary>Kept as set; no request is sent to it.</summary>
        public Uri Url { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        public int Timeout { get; set; } = 100000;

        public bool TraceEnabled { get; set; }

        public Task<FindItemsResults<Item>> FindItems(string parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            return MailboxStore.Run(() => MailboxStore.FindItems(this, new FolderId(parentFolderId), searchFilter, view));
        }

        /// <summary>The address of the mailbox this service works on.</summary>
        internal string MailboxAddress
        {
            get
            {
                var address = ImpersonatedUserId?.Id ?? (Credentials as WebCredentials)?.UserName;
                if (string.IsNullOrWhiteSpace(address))
                    throw new ServiceRequestException("The request failed. The service names no mailbox: set ImpersonatedUserId or WebCredentials.");
                return address.Trim();
            }
        }
    }

    public abstract class ExchangeCredentials
    {
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password)
        {
            UserName = username;
            Password = password;
        }

        internal string UserName { get; }

        internal string Password { get; }
    }

    /// <summary>Any token is taken: there is no server to check it.</summary>
    public sealed class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token)
        {
            Token = token;
        }

        internal string Token { get; }
    }

    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        internal ConnectingIdType IdType { get; }

        internal string Id { get; }
    }

    public abstract class ServiceId
    {
        internal ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public override string ToString() => UniqueId;
    }

    public sealed class ItemId : ServiceId
    {
        public ItemId(string uniqueId) : base(uniqueId)
        {
        }
    }

    public sealed class FolderId : ServiceId
    {
        public FolderId(string uniqueId) : base(uniqueId)
        {
        }

        internal FolderId(WellKnownFolderName folderName) : base(null)
        {
            WellKnownName = folderName;
        }

        internal WellKnownFolderName? WellKnownName { get; }

        public static implicit operator FolderId(WellKnownFolderName folderName) => new FolderId(folderName);

        public static implicit operator FolderId(string uniqueId) => new FolderId(uniqueId);
    }

    /// <summary>Names the thread: the first message id of the References (or In-Reply-To) header, else the message's own.</summary>
    public sealed class ConversationId : ServiceId
    {
        internal ConversationId(string uniqueId) : base(uniqueId)
        {
        }

        public static explicit operator string(ConversationId conversationId) => conversationId?.UniqueId;
    }

    public class ServiceResponseException : Exception
    {
        internal ServiceResponseException(string message, ServiceError errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ServiceError ErrorCode { get; }
    }

    /// <summary>The local store is never busy, so this is never thrown here.</summary>
    public sealed class ServerBusyException : ServiceResponseException
    {
        internal ServerBusyException(string message, int backOffMilliseconds) : base(message, default)
        {
            BackOffMilliseconds = backOffMilliseconds;
        }

        public int BackOffMilliseconds { get; }
    }

    public class ServiceRequestException : Exception
    {
        internal ServiceRequestException(string message) : base(message)
        {
        }
    }

    public sealed class ServiceResponseCollection<TResponse> : IEnumerable<TResponse>
    {
        private readonly List<TResponse> responses = new List<TResponse>();

        internal ServiceResponseCollection(IEnumerable<TResponse> responses)
        {
            this.responses.AddRange(responses);
        }

        public IEnumerator<TResponse> GetEnumerator() => responses.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class GetAttachmentResponse
    {
        internal GetAttachmentResponse(Attachment attachment)
        {
            Attachment = attachment;
        }

        internal Attachment Attachment { get; }
    }
}
