using System;
using System.Collections.Generic;
using System.IO;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// An item a provider reads or writes for a user. Item holds the provider's own object (an EWS
    /// item, a Graph or Google object, a MIME message, a path ...), which the converters cast back.
    /// </summary>
    public class ProviderItem
    {
        public string UserEmailID { get; set; }
        public object Item { get; set; }
        public string ItemID { get; set; }
        public string ItemName { get; set; }
        public string ParentItemID { get; set; }
        public string Path { get; set; }
        public DateTime ItemDateTime { get; set; }
        public DateTime? ItemCreatedDateTime { get; set; }
        public long SizeEstimate { get; set; }
        public bool IsPartialData { get; set; }
        public bool IsItemDeleted { get; set; }
        /// <summary>
        /// Problems met with this item that did not stop it.
        /// </summary>
        public List<Error> WarningErrors { get; set; } = new List<Error>();

        public ProviderItem(string UserEmailID, object Item)
        {
            this.UserEmailID = UserEmailID;
            this.Item = Item;
        }
    }

    public class FolderItem : ProviderItem
    {
        public FolderType FolderType { get; set; }
        public bool IsRootFolder { get; set; }
        /// <summary>
        /// A folder read from a source is migrated unless it is taken out (placeholder folders
        /// say false); no provider sets it.
        /// </summary>
        public bool IsMakedForExecution { get; set; } = true;

        public FolderItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class EmailItem : ProviderItem
    {
        /// <summary>
        /// The MIME message, as text.
        /// </summary>
        public string Raw { get; set; }
        public string ThreadID { get; set; }
        public bool IsRead { get; set; }
        public bool IsDraft { get; set; }
        public bool HasAttachments { get; set; }
        public List<DocumentItem> Attachments { get; set; } = new List<DocumentItem>();

        public EmailItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class CalendarItem : ProviderItem
    {
        public string TimeZone { get; set; }
        public bool HasAttachments { get; set; }
        public List<DocumentItem> Attachments { get; set; } = new List<DocumentItem>();

        public CalendarItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class ContactItem : ProviderItem
    {
        public byte[] Photobytes { get; set; }

        public ContactItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    /// <summary>
    /// A file, or an attachment of a mail or event. Its content is FileData, or the file at Path.
    /// </summary>
    public class DocumentItem : ProviderItem
    {
        public string Name { get; set; }
        public string SourceID { get; set; }
        public string MimeType { get; set; }
        public byte[] FileData { get; set; }
        public long FileSize { get; set; }
        public bool IsEOF { get; set; }
        public bool IsAttachment { get; set; }
        public bool IsInlineAttachment { get; set; }
        public bool IsNewVersion { get; set; }
        public bool IsSharedDriveItem { get; set; }
        public string WebContentLink { get; set; }
        public string WebViewLink { get; set; }
        public string UploadSessionUrl { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastModificationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public long ChunkSize { get; set; }
        public int TotalChunks { get; set; }
        /// <summary>
        /// The window GetDataByteChunk reads: from ChunkOffsetStart up to, not including,
        /// ChunkOffsetEnd.
        /// </summary>
        public long ChunkOffsetStart { get; set; }
        public long ChunkOffsetEnd { get; set; }

        public DocumentItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }

        /// <summary>
        /// The bytes of the current chunk window, cut at the end of the content; null when there
        /// is no content to read or the file cannot be read.
        /// </summary>
        public byte[] GetDataByteChunk()
        {
            try
            {
                long Length = (FileData != null ? FileData.LongLength : new FileInfo(Path).Length);
                long End = Math.Min(ChunkOffsetEnd, Length);
                if (ChunkOffsetStart < 0 || ChunkOffsetStart > End)
                    return null;

                byte[] Chunk = new byte[End - ChunkOffsetStart];
                if (FileData != null)
                {
                    Array.Copy(FileData, ChunkOffsetStart, Chunk, 0, Chunk.Length);
                }
                else
                {
                    using (FileStream Stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        Stream.Seek(ChunkOffsetStart, SeekOrigin.Begin);
                        int Read = 0;
                        while (Read < Chunk.Length)
                        {
                            int Count = Stream.Read(Chunk, Read, Chunk.Length - Read);
                            if (Count == 0) return null;
                            Read += Count;
                        }
                    }
                }
                return Chunk;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class UserItem : ProviderItem
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserInternalID { get; set; }
        public string Password { get; set; }
        public bool IsMakedForExecution { get; set; }

        public UserItem(string UserEmailID) : base(UserEmailID, null) { }
        public UserItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class GroupItem : ProviderItem
    {
        public bool IsTeamGroup { get; set; }

        public GroupItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class TeamItem : ProviderItem
    {
        public TeamItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class SiteItem : ProviderItem
    {
        public string SiteId { get; set; }
        public string WebUrl { get; set; }

        public SiteItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    /// <summary>
    /// An item of a team whose members make up a group on the destination.
    /// </summary>
    public class TeamItemBase : ProviderItem
    {
        public string MemberGroupUniqueName { get; set; }

        public TeamItemBase(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class TeamChannelItem : TeamItemBase
    {
        public string DriveID { get; set; }
        public string ChannelFolderID { get; set; }
        public bool IsPrivateChannel { get; set; }
        public string WikiTabUrl { get; set; }
        public string FilesTabUrl { get; set; }

        public TeamChannelItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class TeamChannelMessageAttachment
    {
        public string AttachmentId { get; set; }
        public string ContentReference { get; set; }
    }

    public class TeamChannelMessagesItem : ProviderItem
    {
        public string MessageID { get; set; }
        public string Subject { get; set; }
        public string BodyContent { get; set; }
        public DateTime? CreationTime { get; set; }
        public bool IsReplyMessage { get; set; }
        public bool IsRegEx { get; set; }
        public string ForestId { get; set; }
        public string TeamID { get; set; }
        public string ChannelID { get; set; }
        public List<TeamChannelMessageAttachment> Attachments { get; set; } = new List<TeamChannelMessageAttachment>();

        public TeamChannelMessagesItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class TeamMemberProperties
    {
        public string GroupName { get; set; }
        public string OemEmailAddress { get; set; }
    }

    public class TeamMemberItem : ProviderItem
    {
        public TeamMemberProperties Properties { get; set; } = new TeamMemberProperties();

        public TeamMemberItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class GroupMemberItem : ProviderItem
    {
        public GroupMemberItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class SiteListItem : ProviderItem
    {
        public string DriveID { get; set; }
        public object Columns { get; set; }

        public SiteListItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class SiteListItemItem : ProviderItem
    {
        public SiteListItemItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class TaskItem : ProviderItem
    {
        public TaskItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    public class CategoryItem : ProviderItem
    {
        public CategoryItem(string UserEmailID, object Item) : base(UserEmailID, Item) { }
    }

    /// <summary>
    /// Keys of the messages a log entry can name (LogInformation.MessageID).
    /// </summary>
    public static class MessageDictonary
    {
        public const string FailedPrrocessItem = "FailedPrrocessItem";
    }
}
