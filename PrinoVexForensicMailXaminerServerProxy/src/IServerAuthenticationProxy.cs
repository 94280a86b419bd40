/*
 * Holds the authentication API, the source of a login response.
 */
namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public interface IServerAuthenticationProxy
    {
        IAuthenticationApi AuthenticationApi { get; }
    }
}
