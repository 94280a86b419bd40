// Stand-in for Google.Apis.Gmail.v1, which is not served here. Written from the callers in
// PrinoVex.Web.ExecutionHandler and the Google Workspace provider: the data classes they read and
// fill, as plain property bags. GmailService.cs holds the Gmail calls the provider makes.
using System.Collections.Generic;

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>A mail message; Raw holds the whole MIME text in base64url form.</summary>
    public class Message
    {
        public virtual string Id { get; set; }
        /// <summary>When the message came in, in milliseconds since 1970 (UTC).</summary>
        public virtual long? InternalDate { get; set; }
        public virtual IList<string> LabelIds { get; set; }
        public virtual string Raw { get; set; }
        public virtual int? SizeEstimate { get; set; }
        public virtual string ThreadId { get; set; }
    }

    /// <summary>A label (folder) of a mailbox; Type is "system" or "user".</summary>
    public class Label
    {
        public virtual string Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Type { get; set; }
    }

    public class ListLabelsResponse
    {
        public virtual IList<Label> Labels { get; set; }
    }

    public class ListMessagesResponse
    {
        /// <summary>The listed messages, with Id and ThreadId only.</summary>
        public virtual IList<Message> Messages { get; set; }
        public virtual string NextPageToken { get; set; }
        public virtual long? ResultSizeEstimate { get; set; }
    }
}
