using System;
using System.Text;

namespace PrinoVex.Web.Common
{
    public static partial class Extensions
    {
        /// <summary>
        /// Resource database names of SharePoint Online's child resources.
        /// </summary>
        public static class SPO
        {
            public static class Enum
            {
                public const string DOCUMENT_LIBRARY = "SiteDocumentLibraries";
                public const string GenericList = "SiteGenericLists";
            }
        }

        /// <summary>
        /// Resource database names of Microsoft Teams' child resources.
        /// </summary>
        public static class MT
        {
            public static class Enum
            {
                public const string TEAMS_CHANNEL = "TeamChannels";
            }
        }
    }
}

namespace PrinoVex.Web.Common.Messages
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception and of each exception inside it, one line each, the inner
        /// ones indented.
        /// </summary>
        public static string RecursiveLog(this Exception Exception)
        {
            StringBuilder Log = new StringBuilder();
            string Indent = "";
            for (Exception Current = Exception; Current != null; Current = Current.InnerException)
            {
                Log.AppendLine(Indent + Current.GetType().Name + ": " + Current.Message);
                Indent += "\t";
            }
            return Log.ToString();
        }
    }
}

namespace PrinoVex.Web.Common.Resources
{
    public static class ResourceExtensions
    {
        /// <summary>
        /// The text of a message key. No message table is part of this source, so the key itself
        /// is the text.
        /// </summary>
        public static string RGetMsg(this string Key)
        {
            return Key;
        }
    }
}
