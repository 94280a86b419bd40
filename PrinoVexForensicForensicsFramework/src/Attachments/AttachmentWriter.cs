/*
 * Stores attachment bytes as files under one configured directory. Initialize must run first: it
 * checks the config, records the base path and creates the directory, optionally wiping an
 * existing one. Write then joins a caller-supplied file name onto that path and rejects any name
 * that resolves outside it. For an existing file it either overwrites it or writes under another
 * name, returning the path actually used.
 */
using PrinoVex.Forensic.Common;
using System;

namespace PrinoVex.Forensic.ForensicsFramework.Attachments
{
    public class AttachmentWriterConfig
    {
        public string BasePath { get; set; }
        /// <summary>
        /// When true, Initialize recursively deletes the base directory and everything in it before
        /// recreating it empty.
        /// </summary>
        public bool DeleteIfAlreadyExists { get; set; } = false;
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class DiskWriter : IAttachmentWriter
    {
        public string BasePath { get; private set; }
        public void Initialize(AttachmentWriterConfig AttachmentWriterConfig)
        {
            if (null == AttachmentWriterConfig) throw new ArgumentNullException(nameof(AttachmentWriterConfig));
            if (string.IsNullOrEmpty(AttachmentWriterConfig.BasePath))
                throw new ArgumentException("Attachment writer config must have proper base path");

            this.BasePath = AttachmentWriterConfig.BasePath;

            if (AttachmentWriterConfig.DeleteIfAlreadyExists && System.IO.Directory.Exists(AttachmentWriterConfig.BasePath))
                System.IO.Directory.Delete(AttachmentWriterConfig.BasePath, true);
            // CreateDirectory does nothing to an existing directory, so without the delete flag,
            // files from earlier runs stay in place.
            System.IO.Directory.CreateDirectory(AttachmentWriterConfig.BasePath);
        }

        public string Write(string FileName, byte[] Data, bool OverwriteExisting = false)
        {
            if (string.IsNullOrEmpty(FileName))
                throw new ArgumentNullException(nameof(FileName));

            // Path.Combine returns FileName unchanged when it is rooted and keeps any ".."
            // segments, so only the containment check below keeps the result under BasePath.
            string attachmentLocalPath = System.IO.Path.Combine(this.BasePath, FileName);
            if (!IsInsideBasePath(this.BasePath, attachmentLocalPath))
                throw new ArgumentException("Attachment file name must resolve to a location inside the base path", nameof(FileName));
            // Without overwrite, an existing file is replaced by the name
            // Helper.NextAvailableFilename builds from the "_{0}" pattern; callers must use the
            // returned path, not their own name.
            if (System.IO.File.Exists(attachmentLocalPath) && !OverwriteExisting)
                attachmentLocalPath = Helper.NextAvailableFilename(attachmentLocalPath, "_{0}");
            System.IO.File.WriteAllBytes(attachmentLocalPath, Data);
            return attachmentLocalPath;
        }

        private static bool IsInsideBasePath(string basePath, string path)
        {
            // A trailing separator is forced onto the base so a prefix match cannot leak into a
            // sibling: base "C:\data" becomes "C:\data\", which "C:\database\x" no longer starts
            // with. Case is ignored in the comparison.
            string fullBase = System.IO.Path.GetFullPath(basePath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
