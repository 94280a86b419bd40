/*
 * Entry point used before any token exists: builds only the authentication API, rooted at BaseUrl
 * plus /authentication and sharing the caller's HttpClient, with no auth token.
 */
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public class ServerAuthenticationProxy : IServerAuthenticationProxy
    {
        public IAuthenticationApi AuthenticationApi { get; private set; }

        public ServerAuthenticationProxy(string BaseUrl, HttpClient HttpClient)
        {
            this.AuthenticationApi = new AuthenticationApi(BaseUrl + "/authentication", HttpClient);
        }
    }
}
