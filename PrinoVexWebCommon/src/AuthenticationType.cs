namespace PrinoVex.Web.Common
{
    /// <summary>
    /// The kind of credential an AuthenticationConfig holds.
    /// </summary>
    public enum AuthenticationType
    {
        BasicAuth,
        OAuth,
        O_Auth,
        ServiceAccount,
        ServiceAccountBased,
        ApplicationTokenBased,
        IMAP
    }
}
