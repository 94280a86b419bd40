/*
 * Extends the shared ProxyBase operations for DataLoadPlugin records with a lookup by name;
 * ServerProxy roots this client at /master/plugins/dataload.
 */
using PrinoVex.Forensic.DataProvider.Model.Master;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master
{
    public class DataLoadPluginApi : ProxyBase<DataLoadPlugin>, IDataLoadPluginApi
    {
        public DataLoadPluginApi(string URI, string AuthToken, HttpClient HttpClient) : base(URI, AuthToken, HttpClient)
        {
        }

        async public Task<DataLoadPlugin> GetAsync(string Name)
        {
            // Name is concatenated as-is after getbyname/, with no encoding applied here.
            HttpResponseMessage responseMessage = await this.ExecuteAsync(HttpMethod.Get, "getbyname/" + Name);
            return await this.ReadAndDeserializeResponseAsync(responseMessage);
        }
    }
}
