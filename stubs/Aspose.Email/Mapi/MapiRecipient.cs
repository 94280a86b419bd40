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

        public string EmailAddress { get; set; }

        public string DisplayName { get; set; }

        public MapiRecipientType RecipientType { get; set; }

        public MapiRecipientTrackStatus RecipientTrackStatus { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class MapiRecipientCollection : IEnumerable<MapiRecipient>
    {
        [JsonProperty]
        private readonly List<MapiRecipient> items = new List<MapiRecipient>();

        public int Count => items.Count;

        public MapiRecipient this[int index] => items[index];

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
