using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.ClientService;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public class ClientServiceProxy : IClientServiceProxy
    {
        public string AuthToken { get; private set; }
        public IInvokePluginApi InvokePluginApi { get; private set; }

        public ClientServiceProxy(string BaseUrl, string AuthToken, HttpClient HttpClient)
        {
            this.AuthToken = AuthToken;
            // The plugin client gets the stored token, so its requests carry the Authorization
            // header; the token is also kept on AuthToken.
            InvokePluginApi = new InvokePluginApi(BaseUrl ?? string.Empty, AuthToken ?? string.Empty, HttpClient);
        }
    }
}
