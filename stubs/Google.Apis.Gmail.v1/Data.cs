// Stand-in for Google.Apis.Gmail.v1, which is not served here. Written from the callers in
// PrinoVex.Web.ExecutionHandler: the data classes they read and fill, as plain property bags.
// The Gmail calls themselves belong to the Google Workspace provider.
using System.Collections.Generic;

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>A mail message; Raw holds the whole MIME text in base64url form.</summary>
    public class Message
    {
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
}
