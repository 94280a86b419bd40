namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Signs a provider in with an AuthenticationConfig; every provider has one.
    /// </summary>
    public interface IAuthenticator
    {
        bool IsAuthenticated { get; }
        string UserEmailID { get; }
        object Credential { get; }
        string Token { get; }
        AuthenticationConfig AuthenticationConfig { get; }

        IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig);
        bool Authenticate();
        bool RefreshToken();
        bool LogOFF();
        WorkLoadPermissions FetchPermissions(PermissionMode mode);
    }

    /// <summary>
    /// A provider that can renew its own sign-in; the retry helpers look for it.
    /// </summary>
    public interface IProviderAuthenticator
    {
        bool RefreshToken();
    }
}
