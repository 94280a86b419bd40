using System;
using MimeKit.Utils;

namespace PrinoVex.Web.FileSystem
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// The parent of a path relative to the user's root, with '/' separators: "Email/Inbox/A"
        /// gives "Email/Inbox". A path with no separator gives "ROOT".
        /// </summary>
        public static string GetParent(string FolderPath)
        {
            string Entry = FolderPath.Replace("\\", "/");
            int LastIndex = Entry.LastIndexOf("/");
            return LastIndex < 0 ? "ROOT" : Entry.Substring(0, LastIndex);
        }

        /// <summary>
        /// Whether FilePath lies inside the folder RootPath, comparing full paths with the root's
        /// trailing separator, so a root "/data" does not hold "/database/x" nor itself.
        /// </summary>
        public static bool IsUnderRoot(string RootPath, string FilePath)
        {
            return System.IO.Path.GetFullPath(FilePath).StartsWith(System.IO.Path.GetFullPath(RootPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A message's Date header (RFC 2822, e.g. "Tue, 2 Jan 2024 10:00:00 +0100 (CET)") as text
        /// DateTime.Parse reads; text that is no such date comes back as it is.
        /// </summary>
        public static string GetDateTime(string DateHeader)
        {
            return DateHeader != null && DateUtils.TryParse(DateHeader, out DateTimeOffset Date) ? Date.ToString("o") : DateHeader;
        }
    }
}
