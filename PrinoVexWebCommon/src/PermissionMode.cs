namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Which permissions IAuthenticator.FetchPermissions checks.
    /// </summary>
    public enum PermissionMode
    {
        Read,
        Write,
        READ,
        WRITE,
        ReadOnly
    }
}
