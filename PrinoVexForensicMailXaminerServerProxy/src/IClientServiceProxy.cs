/*
 * Client-service entry point exposing the auth token string and the plugin-invocation API.
 */
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.ClientService;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public interface IClientServiceProxy
    {
        string AuthToken { get; }

        IInvokePluginApi InvokePluginApi { get; }
    }
}
