// Stand-in: written from the calls this project makes, not the library's code.
// What messages, calendar items and contacts share: subject, bodies, properties, attachments,
// categories and sensitivity.
using System;
using Aspose.Email.Storage.Pst;
using Newtonsoft.Json;

namespace Aspose.Email.Mapi
{
    public enum BodyContentType
    {
        PlainText,
        Html,
        Rtf
    }

    public abstract class MapiMessageItemBase : IDisposable
    {
        [JsonProperty]
        private string body;
        [JsonProperty]
        private string bodyHtml;
        [JsonProperty]
        private string bodyRtf;
        [JsonProperty]
        private BodyContentType bodyType;

        public virtual string Subject { get; set; }

        public MapiPropertyCollection Properties { get; } = new MapiPropertyCollection();

        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();

        public string[] Categories { get; set; }

        public MapiSensitivity Sensitivity { get; set; }

        /// <summary>The plain text body; made from the HTML or RTF body when only those were given.</summary>
        [JsonIgnore]
        public string Body
        {
            get
            {
                if (body != null)
                    return body;
                string html = BodyHtml;
                return html == null ? null : BodyConverter.HtmlToText(html);
            }
            set
            {
                body = value;
                if (bodyHtml == null && bodyRtf == null)
                    bodyType = BodyContentType.PlainText;
            }
        }

        /// <summary>The HTML body; made from the RTF body when only that was given.</summary>
        [JsonIgnore]
        public string BodyHtml
        {
            get
            {
                if (bodyHtml != null)
                    return bodyHtml;
                return bodyRtf == null ? null : BodyConverter.RtfToHtml(bodyRtf);
            }
        }

        [JsonIgnore]
        public string BodyRtf => bodyRtf;

        [JsonIgnore]
        public BodyContentType BodyType => bodyType;

        public void SetBodyContent(string content, BodyContentType contentType)
        {
            body = null;
            bodyHtml = null;
            bodyRtf = null;
            switch (contentType)
            {
                case BodyContentType.Html:
                    bodyHtml = content;
                    break;
                case BodyContentType.Rtf:
                    bodyRtf = content;
                    break;
                default:
                    body = content;
                    break;
            }
            bodyType = contentType;
        }

        /// <summary>Keeps a plain and an HTML body side by side, as a MIME message carries them.</summary>
        internal void SetBodies(string plain, string html)
        {
            body = plain;
            bodyHtml = html;
            bodyRtf = null;
            bodyType = html != null ? BodyContentType.Html : BodyContentType.PlainText;
        }

        internal void SetBodies(string plain, string html, string rtf, BodyContentType type)
        {
            body = plain;
            bodyHtml = html;
            bodyRtf = rtf;
            bodyType = type;
        }

        internal string StoredPlainBody => body;

        internal string StoredHtmlBody => bodyHtml;

        public void SetProperty(MapiProperty property)
        {
            if (property != null)
                Properties.Set(property);
        }

        /// <summary>The message class an item of this kind is stored under.</summary>
        internal abstract string ItemMessageClass { get; }

        /// <summary>Nothing is held open: the item lives in memory.</summary>
        public void Dispose()
        {
        }
    }
}
