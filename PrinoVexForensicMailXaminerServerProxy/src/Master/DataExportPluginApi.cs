/*
 * Gives DataExportPlugin records the shared ProxyBase operations and adds none of its own;
 * ServerProxy roots it at /master/plugins/dataexport.
 */
using PrinoVex.Forensic.DataProvider.Model.Master;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master
{
    public class DataExportPluginApi : ProxyBase<DataExportPlugin>, IDataExportPluginApi
    {
        public DataExportPluginApi(string URI, string AuthToken, HttpClient HttpClient) : base(URI, AuthToken, HttpClient)
        {
        }
    }
}
