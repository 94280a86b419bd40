using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PrinoVex.Web.Common
{
    public static class Constants
    {
        /// <summary>
        /// Characters no file or folder name may hold on Windows or Linux.
        /// </summary>
        public static readonly Regex InvalidFileNameChars = new Regex(@"[\\/:*?""<>|\x00-\x1F]", RegexOptions.Compiled);

        /// <summary>
        /// The workload options of a project, by the names of WorkLoadOptions' properties.
        /// </summary>
        public static readonly string[] WorkLoadOptionsProps = new string[]
        {
            "User", "UserCreation", "Email", "Calendar", "Contact", "Document", "Category", "Task",
            "Group", "GroupCreation", "GroupMember",
            "Team", "TeamCreation", "TeamMember", "TeamChannel", "TeamChannelMessage", "TeamChannelFile",
            "Site", "SiteDocumentLibrary", "SiteDocumentLibraryFile", "SiteGenericList", "SiteGenericListItem"
        };

        public static readonly string[] UserWorkLoadOptions = new string[] { "User", "UserCreation", "Email", "Calendar", "Contact", "Document", "Category", "Task" };
        public static readonly string[] GroupWorkLoadOptions = new string[] { "Group", "GroupCreation", "GroupMember" };
        public static readonly string[] TeamWorkLoadOptions = new string[] { "Team", "TeamCreation", "TeamMember", "TeamChannel", "TeamChannelMessage", "TeamChannelFile" };
        public static readonly string[] SiteWorkLoadOptions = new string[] { "Site", "SiteDocumentLibrary", "SiteDocumentLibraryFile", "SiteGenericList", "SiteGenericListItem" };

        /// <summary>
        /// Workloads whose children take the parent's date filter and permission settings.
        /// </summary>
        public static readonly Dictionary<string, List<string>> NestedWorkLoad = new Dictionary<string, List<string>>
        {
            { "TeamChannel", new List<string> { "TeamChannelMessage", "TeamChannelFile" } },
            { "SiteDocumentLibrary", new List<string> { "SiteDocumentLibraryFile" } },
            { "SiteGenericList", new List<string> { "SiteGenericListItem" } }
        };

        /// <summary>
        /// Resource database names of the modules.
        /// </summary>
        public static class Module
        {
            public const string SPO = "Sites";
        }
    }

    public static class FilePathHelper
    {
        /// <summary>
        /// The separator of the paths that providers hand over ('/').
        /// </summary>
        public const char DirectorySeparatorChar = '/';

        public static string CombinePath(string[] Parts)
        {
            return string.Join(DirectorySeparatorChar.ToString(), Parts);
        }

        /// <summary>
        /// Replaces OldValue in the path, ordinal and case-sensitive, after turning '\' into '/'.
        /// </summary>
        public static string Replace(string Path, string OldValue, string NewValue)
        {
            if (string.IsNullOrEmpty(Path) || string.IsNullOrEmpty(OldValue))
                return Path;
            return Path.Replace('\\', DirectorySeparatorChar).Replace(OldValue.Replace('\\', DirectorySeparatorChar), NewValue);
        }
    }

    /// <summary>
    /// Imported by ModuleSettings with `using static`; it holds nothing of its own yet.
    /// </summary>
    public static class JsonTranslator
    {
    }
}
