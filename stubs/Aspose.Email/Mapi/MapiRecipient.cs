// Stand-in: written from the calls this project makes, not the library's code.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Aspose.Email.Mapi
{
    public enum MapiRecipientType
    {
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3
    }

    /// <summary>A meeting attendee's answer (PidTagRecipientTrackStatus values, MS-OXOCAL).</summary>
    public enum MapiRecipientTrackStatus
    {
        None = 0,
        Tentative = 2,
        Accepted = 3,
        Declined = 4
    }

    public class MapiRecipient
    {
        [JsonConstructor]
        internal MapiRecipient(string emailAddress, string displayName, MapiRecipientType recipientType)
        {
            EmailAddress = emailAddress;
            DisplayName = displayName;
            RecipientType = recipientType;
        }

        public string EmailAddress { get; }

        public string DisplayName { get; }

        public MapiRecipientType RecipientType { get; }

        /// <summary>The attendee's answer to a meeting request.</summary>
        [JsonProperty]
        public MapiRecipientTrackStatus RecipientTrackStatus { get; internal set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class MapiRecipientCollection : IEnumerable<MapiRecipient>
    {
        [JsonProperty]
        private readonly List<MapiRecipient> items = new List<MapiRecipient>();

        public int Count => items.Count;

        public MapiRecipient Add(string address, string displayName, MapiRecipientType recipientType)
        {
            var recipient = new MapiRecipient(address, displayName, recipientType);
            items.Add(recipient);
            return recipient;
        }

        public IEnumerator<MapiRecipient> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
