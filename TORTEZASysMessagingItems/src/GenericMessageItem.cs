using System;
using System.Collections;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Base of every message-store item: a mail, an appointment or a task, with its attachments.
    /// Attachments holds TORTEZA.SysMessagingItems.Attachment objects and is null until a reader
    /// fills it.
    /// </summary>
    [Serializable]
    public class GenericMessageItem
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public ArrayList Attachments { get; set; }
    }

    /// <summary>
    /// One mail message. DateTime.MinValue in SentOn or ReceivedDateTime means the date is not
    /// known. Importance is 0 (low), 1 (normal) or 2 (high), as in ImportanceType.
    /// </summary>
    [Serializable]
    public class Mail : GenericMessageItem
    {
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime ReceivedDateTime { get; set; }
        public int Importance { get; set; }
        public string HTMLBody { get; set; }
        public byte[] ByteArrHtmlBody { get; set; }
        public string RTFBody { get; set; }
        public string BodyPrefix { get; set; }
        /// <summary>
        /// Code page of the HTML body bytes; 0 or less means none was given.
        /// </summary>
        public int InternetCodepage { get; set; }
        public string InternetMessageID { get; set; }
        /// <summary>
        /// The raw transport header block, one "Name: value" line per header.
        /// </summary>
        public string TransportMessageHeader { get; set; }

        /// <summary>
        /// Header name to all of its values, in the order they stand in the header. A field, so
        /// that it can be filled as an out argument.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, ArrayList> m_dictInternetHeaderProps;

        /// <summary>
        /// Path of the EML file last written for this mail.
        /// </summary>
        public string m_strEMLFilePath;

        public Mail()
        {
            SentOn = DateTime.MinValue;
            ReceivedDateTime = DateTime.MinValue;
            Importance = (int)ImportanceType.NORMAL;
        }
    }

    /// <summary>
    /// One calendar appointment. RecurrenceObject is null for a single appointment;
    /// RecurrenceString holds the readable sentence built from it.
    /// </summary>
    [Serializable]
    public class AppointmentItem : GenericMessageItem
    {
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public Recurrence RecurrenceObject { get; set; }
        public string RecurrenceString { get; set; }
    }

    /// <summary>
    /// One task. ObjectRecurrence is the repeat rule and Recurrence its readable sentence.
    /// </summary>
    [Serializable]
    public class TaskItem : GenericMessageItem
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public Recurrence ObjectRecurrence { get; set; }
        public string Recurrence { get; set; }
    }

    /// <summary>
    /// One attachment of a message item. The content is in AsArray, or on disk at
    /// Attachment_Path. An embedded item (IsEmbeded) carries the attached Mail or
    /// AppointmentItem in EmbeddedMessage; a hidden one is an inline part referred to by its
    /// ContentID from the HTML body.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        public string FileName { get; set; }
        public string FileNameLong { get; set; }
        public string DisplayName { get; set; }
        public string Extension { get; set; }
        public string Attachment_Path { get; set; }
        public string ContentID { get; set; }
        public byte[] AsArray { get; set; }
        public bool Hidden { get; set; }
        public bool IsEmbeded { get; set; }
        public object EmbeddedMessage { get; set; }
    }
}
