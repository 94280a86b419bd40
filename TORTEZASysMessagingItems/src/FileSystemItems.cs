using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// Identifies a file found on a file system.
    /// </summary>
    [Serializable]
    public class FileID
    {
        public string m_strFileID { get; set; }
    }
}

namespace TORTEZA.SysFileSystemItems
{
    /// <summary>
    /// Placeholder: the index items import this namespace, but use nothing from it.
    /// </summary>
    public static class SysFileSystemItemsNamespace
    {
    }
}
