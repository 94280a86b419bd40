/*
 * Sends a plugin command to the server by POSTing it to a route built from the execution type. Any
 * non-success response becomes a ServerProxyException that carries the status code and the
 * response body. ReadResponseAsync reads that body as text. If the read itself fails, it still
 * throws ServerProxyException with the same status code, wrapping the read error.
 */
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.ClientService
{
    public class InvokePluginApi : HttpProxy, IInvokePluginApi
    {
        public InvokePluginApi(String URI, String AuthToken, HttpClient HttpClient) : base(URI, AuthToken, HttpClient)
        {
        }

        async public Task InvokePlugin(ExecutionType ExecutionType, PluginCommand PluginCommand)
        {
            // The enum member's name, not its numeric value, becomes the last path segment of the
            // route.
            HttpResponseMessage responseMessage = await this.ExecuteAsync(HttpMethod.Post, string.Format("plugins/invokeplugin/{0}", ExecutionType.ToString()), PluginCommand);
            if (!responseMessage.IsSuccessStatusCode)
            {
                // The body is read only on failure, so the exception can carry the server's own
                // error text.
                string responseString = await this.ReadResponseAsync(responseMessage);
                throw new ServerProxyException((int)responseMessage.StatusCode, responseString);
            }
        }


        async public Task<string> ReadResponseAsync(HttpResponseMessage responseMessage)
        {
            try
            {
                using (var responseStream = await responseMessage.Content.ReadAsStreamAsync())
                {
                    var reader = new System.IO.StreamReader(responseStream);
                    string response = await reader.ReadToEndAsync();
                    return response;
                }
            }
            catch (Exception ex)
            {
                throw new ServerProxyException((int)responseMessage.StatusCode, ex.Message, ex);
            }
        }
    }
}
