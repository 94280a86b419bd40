/*
 * Client-service call that sends a PluginCommand with an ExecutionType and returns no result.
 */
using PrinoVex.Forensic.DataProvider.Model;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.ClientService
{
    public interface IInvokePluginApi : IHttpProxy
    {
        Task InvokePlugin(ExecutionType ExecutionType, PluginCommand PluginCommand);
    }
}
