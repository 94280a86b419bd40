/*
 * Describes one file attached to a chat message: its identifier, saved and transfer paths, name,
 * extension, category, size and attachment type. ChatItem holds these in its AttachmentInfo array.
 * The constructor only presets the type and leaves every other property for the caller to fill.
 */
using FileItems;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.IndexerItems
{
    public class MessengerAttachment
    {

        public FileItems.AttachmentID AttachmentID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string AttachSavedPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string AttachmentName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Extension
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Category
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Held as text, not as a number; nothing here parses or checks its format, so any string
        /// is accepted.
        /// </summary>
        public string FileSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string AttachTransferPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public AttachmentType AttachmentFileType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Presets FilePost so a new attachment has that type unless the caller overrides it. The
        /// string properties start null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MessengerAttachment()
        {
            AttachmentFileType = AttachmentType.FilePost;
        }
    }
}
