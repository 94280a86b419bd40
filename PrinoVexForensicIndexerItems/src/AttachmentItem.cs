/*
 * Holds one attachment as a document for Elasticsearch through the NEST client, and links it to
 * its mail folder, mailbox and source file by string IDs. NEST attributes on a few properties set
 * their mapping: some stay in the stored document but are not indexed, some are left out of it,
 * and two are mapped as objects. Every other property has no attribute, so its mapping depends on
 * the client's settings and inference.
 */
using System; 
using System.Collections.Generic;
using Nest;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysFileSystemItems;

namespace PrinoVex.Forensic.IndexerItems
{
    public class AttachmentItem : CommonBaseItem
    {
        /// <summary>
        /// Mapped as an object field under this explicit name: the attachment pipeline writes the
        /// extracted content and its details there.
        /// </summary>
        [Nest.Object(Name = "AttachmentEntry")]
        public Nest.Attachment AttachmentEntry { get; set; }

        /// <summary>
        /// Stored with the document and returned with hits, but not indexed, so queries cannot
        /// match on it.
        /// </summary>
        [Nest.Text(Index = false)]
        public string Data { get; set; }
        public string DisplayName { get; set; }
        public string MailFolderID { get; set; }
        public string FileName { get; set; }

        public string ContentID { get; set; }

        public string FileNameLong { get; set; }

        public string PathNameLong { get; set; }

        public string ContentBase { get; set; }

        public string ContentLocation { get; set; }

        public string Extension { get; set; }

        public string CompAttachId { get; set; }

        public string SourceFileName
        {
            get; set;
        }
        public string folderid
        {
            get; set;
        }
        public string strmailboxid
        {
            get; set;
        }

        public string m_strReaderID
        {
            get; set;
        }

        public string HashId
        {
            get; set;
        }

        public string Category
        { get; set; }

        public string AttachUniqueID { get; set; }

        public string itemtype { get; set; }

        public string Attachment_Path
        { get; set; }

        public string MIMEEncoding { get; set; }
        public string CompDocumentId { get; set; }

        public string SourceFilePath
        { get; set; }

        public string PathName
        { get; set; }
        public string PathOnDisk
        { get; set; }
        public TORTEZA.SysMessagingItems.AttachmentID Attachment_ID { get; set; }

        /// <summary>
        /// Left out of the mapping and of the indexed document, so any bytes held here stay on the
        /// object only.
        /// </summary>
        [Nest.Text(Ignore = true)]
        public byte[] AsArray { get; set; }

        /// <summary>
        /// Unlike AsArray, these bytes are kept in the stored document but are not indexed.
        /// </summary>
        [Nest.Text(Index = false)]
        public byte[] AdditionalInfo { get; set; }

        public bool Hidden { get; set; }

        public bool AttachmentContactPhoto { get; set; }

        public bool IsEmbeded { get; set; }

        public bool IsBookmarked { get; set; }

        public bool IsOLEObject { get; set; }

        public bool IsIndexed { get; set; }

        public bool IsSyncedToServer { get; set; }

        /// <summary>
        /// As an int this holds sizes only up to 2,147,483,647 bytes.
        /// </summary>
        public int FileSize { get; set; }

        public int AttachmentLinkID { get; set; }

        public int Position { get; set; }

        public Int32 Type { get; set; }

        public Int32 EmbeddedMessageType { get; set; }

        public Int32 AttachmentNo { get; set; }

        public int MIMESeq { get; set; }

        public long Flags { get; set; }

        /// <summary>
        /// A DateTime cannot be null, so any of these times left unset holds DateTime.MinValue
        /// rather than an empty value.
        /// </summary>
        public DateTime LastModificationTime { get; set; }

        public DateTime ExceptionEndTime { get; set; }

        public DateTime ExceptionStartTime { get; set; }

        public DateTime CreationTime { get; set; }

        public MetaDataProperties FileMetaDataProperties { get; set; }
        public object ExtraMailProperties { get; set; }

        /// <summary>
        /// Left out of the indexed document, as the indexer's connection settings also say (an
        /// attribute that maps it while the settings ignore it breaks NEST 7's nested mapping).
        /// </summary>
        [Nest.Text(Ignore = true)]
        public object EmbeddedMessage { get; set; }
        /// <summary>
        /// Mapped as an object, so the keys of each dictionary become sub-fields with double
        /// values, and the list places several such objects under the one field.
        /// </summary>
        [Nest.Object]
        public List<Dictionary<string, double>> ScanResults { get; set; }
        public string OcrText { get; set; }

    }
}
