/*
 * Holds the fields pulled from one mail-like item as plain auto-properties for indexing through
 * NEST: file paths, subject, bodies, sender and recipients, flags, attachments and raw bytes. The
 * class has no logic beyond one alias, SenderFieldForReport, which reads and writes
 * SenderEmailAddress, so both names always show the same value. NEST attributes on some properties
 * shape how an item is mapped when sent to Elasticsearch. Members marked Ignore are left out of
 * the mapped document, and the attachment list is mapped as nested objects. Every accessor is
 * marked NoInlining, so each get and set stays a real method call.
 */
using TORTEZA.SysMessagingItems;
using Nest;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.IndexerItems
{
    public class ContainerItemsBase : CommonBaseItem
    {
        /// <summary>
        /// Untyped table of extra properties; keys and values are both object, so readers must cast
        /// what they take out.
        /// </summary>
        public Hashtable m_objCustomPropertiesHash { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public Dictionary<string, int> m_objCustomPropertiesDataType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public IPMClassType m_objIPMClassType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public int AttachmentCount { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public double m_ItemSize { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string SignBy { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string Encryptoinmethod { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string IPMClass { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string SourceFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string AbsoluteFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string FileName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string Subject { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string HTMLBody { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string Body { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string RTFBody { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string DomainSenderFieldForReport { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public List<string> DomainFieldForReport { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string SenderEmailAddress { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Alias with no storage of its own. Setting this to "x" makes SenderEmailAddress "x" as
        /// well, and assigning SenderEmailAddress changes what this returns.
        /// </summary>
        public string SenderFieldForReport
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.SenderEmailAddress;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SenderEmailAddress = value;
            }
        }

        public List<string> DomainRecipientsFieldForReport { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public List<string> RecipientsFieldForReport { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// NEST maps this as a text field with indexing turned off, so the value travels with the
        /// document but cannot be searched through this field.
        /// </summary>
        [Text(Index = false)]
        public bool IsEncrypted { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public bool IsAttach { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public bool IsDigitalSign { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public bool IsEmbedded { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public bool IsDeleted { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public object ExtraMailProperties { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Ignore keeps this untyped list out of the NEST mapping and the serialized document;
        /// NAttachments is the attachment list that does go into the index.
        /// </summary>
        [Text(Ignore = true)]
        public ArrayList Attachments { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public ArrayList Recipients { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// A nested mapping keeps each AttachmentItem's fields together as one hidden sub-document.
        /// A query can then require several conditions to match the same attachment, rather than
        /// values spread across different attachments.
        /// </summary>
        [Nested]
        public List<AttachmentItem> NAttachments { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Raw message bytes are ignored by the mapping, so large binary content stays in memory on
        /// the object but never reaches the indexed document.
        /// </summary>
        [Text(Ignore = true)]
        public byte[] MimeContent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Likewise ignored, so the byte form of the HTML body is kept apart from the HTMLBody
        /// string that is indexed.
        /// </summary>
        [Text(Ignore = true)]
        public byte[] ByteArrHtmlBody { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string CC { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string BCC { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string To { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Assigns nothing. Every reference property, the lists included, starts as null and must
        /// be set before items are added. Numbers start at 0 and flags at false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContainerItemsBase()
        {
        }
    }
}
