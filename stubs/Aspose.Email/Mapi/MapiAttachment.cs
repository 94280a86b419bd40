// Stand-in: written from the calls this project makes, not the library's code.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Aspose.Email.Mapi
{
    public class MapiAttachment
    {
        [JsonConstructor]
        internal MapiAttachment(string displayName, byte[] binaryData)
        {
            DisplayName = displayName;
            BinaryData = binaryData ?? new byte[0];
        }

        /// <summary>The file name the attachment is shown under.</summary>
        public string DisplayName { get; internal set; }

        public byte[] BinaryData { get; internal set; }

        /// <summary>The attached content (the same bytes as BinaryData).</summary>
        [JsonIgnore]
        public byte[] Content => BinaryData;

        /// <summary>Content-ID of an attachment that the HTML body shows inline; null otherwise.</summary>
        [JsonProperty]
        internal string ContentId { get; set; }

        [JsonProperty]
        internal string MimeType { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class MapiAttachmentCollection : IEnumerable<MapiAttachment>
    {
        [JsonProperty]
        private readonly List<MapiAttachment> items = new List<MapiAttachment>();

        public int Count => items.Count;

        public void Add(string name, byte[] data)
        {
            items.Add(new MapiAttachment(name, data));
        }

        internal void Add(MapiAttachment attachment) => items.Add(attachment);

        public IEnumerator<MapiAttachment> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
