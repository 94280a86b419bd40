using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Basic properties of a file: what the file system tells (size, dates, attributes) and the
    /// title, subject and author its document properties hold.
    /// </summary>
    [Serializable]
    public class MetaDataProperties
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// The file attributes as text, for example "ReadOnly, Archive".
        /// </summary>
        public string AttributeAsString { get; set; }
        public int Size { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DateTime LastAccessTimeDate { get; set; }
    }

    /// <summary>
    /// Properties common to office documents.
    /// </summary>
    [Serializable]
    public class DocumentProperties
    {
        public string Application { get; set; }
        public string Keywords { get; set; }
        public string Version { get; set; }
    }

    [Serializable]
    public class PDFProperties
    {
        public string Information { get; set; }
        public string PdfProducer { get; set; }
    }

    /// <summary>
    /// Extended properties of an office document, each as text. The spellings are the index
    /// field names.
    /// </summary>
    [Serializable]
    public class OfficeMetaData
    {
        public string Categories { get; set; }
        public string Company { get; set; }
        public string ContentCreated { get; set; }
        public string ContentStatus { get; set; }
        public string ContentType { get; set; }
        public string Langauge { get; set; }
        public string LastAuthor { get; set; }
        public string LastSavedBy { get; set; }
        public string Manager { get; set; }
        public string PresnetaionFormat { get; set; }
        public string ProgramName { get; set; }
        public string RevisionNumber { get; set; }
        public string Scale { get; set; }
    }

    /// <summary>
    /// Properties of any image. The JPEG properties add the EXIF fields.
    /// </summary>
    [Serializable]
    public class ImageProperties
    {
    }

    [Serializable]
    public class JpegImageProperties : ImageProperties
    {
        public string Artist { get; set; }
        public string Copyright { get; set; }
        public string Make { get; set; }
        public string GPSLatitude { get; set; }
        public string GPSLongitude { get; set; }
    }

    /// <summary>
    /// Kind of a calendar entry as the index stores it. No reader sets one yet.
    /// </summary>
    public enum AppoinmentType
    {
    }
}
