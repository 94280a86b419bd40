namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Where and how an AuthenticationConfig signs in.
    /// </summary>
    public enum AuthenticationMode
    {
        SourceAuth,
        DestinationAuth,
        Modern,
        Basic,
        ActiveDirectory,
        WindowsImpersonation,
        FileSystem,
        FileSystemRead,
        ForFolders,
        PST
    }
}
