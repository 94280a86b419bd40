using System.IO;

namespace PrinoVex.Web.EmbeddedContent.Service
{
    /// <summary>
    /// Names the place of the background task handlers: the execution service keys each handler
    /// it builds by project, this sub-folder and resource.
    /// </summary>
    public static class EmbeddedProcessHandlerFactory
    {
        public static string BackGroundTaskSubFolder()
        {
            return Path.DirectorySeparatorChar + "BackGroundTask" + Path.DirectorySeparatorChar;
        }
    }
}
