/*
 * Describes one file attached to a chat message: its identifier, display name, extension,
 * category, size, saved and transfer paths, and whether it was posted or received.
 */
using System;

namespace FileItems
{
    public class Attachment
    {
        /// <summary>
        /// FilePost is 2 and FileRecieved is 1, the same numbers as the matching members of
        /// ChatRecord.ChatMessageType.
        /// </summary>
        public enum AttachmentType {FilePost=2, FileRecieved=1 }
        public AttachmentID AttachmentID;
        public String AttachSavedPath;
        public String AttachmentName;
        public String Extension;
        public String Category;
        public String FileSize;
        public String AttachTransferPath;
        public AttachmentType AttachmentFileType;
        /// <summary>
        /// Every string starts empty rather than null, FileSize included, since it is kept as text.
        /// AttachmentID stays null until a caller assigns it.
        /// </summary>
        public Attachment()
        {
            this.AttachmentID = null;
            AttachSavedPath = String.Empty;
            AttachmentName = String.Empty;
            Extension = String.Empty;
            Category = String.Empty;
            FileSize = String.Empty;
            AttachTransferPath = String.Empty;
            AttachmentFileType = AttachmentType.FilePost;
        }
    }
}
