/*
 * Holds one authenticated connection's settings and builds the master-data API clients from them.
 * Each client is rooted at its own sub-path of the base URL and shares the same token and
 * HttpClient. Case-scoped clients are created on demand from the stored values.
 */
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public class ServerProxy : IServerProxy
    {
        public IProjectApi ProjectApi { get; private set; }
        public IDataLoadPluginApi DataLoadPluginApi { get; private set; }
        public IDataExportPluginApi DataExportPluginApi { get; private set; }
        public string AuthToken { get; private set; }
        /// <summary>
        /// Kept after construction so that case clients can later be built with the same root and
        /// client.
        /// </summary>
        private readonly string _baseUrl = null;
        private readonly HttpClient _httpClient = null;


        public ServerProxy(string BaseUrl, string AuthToken, HttpClient HttpClient)
        {
            _httpClient = HttpClient;
            _baseUrl = BaseUrl;
            this.AuthToken = AuthToken;
            this.ProjectApi = new ProjectApi(_baseUrl + "/master/projects", AuthToken, _httpClient);
            this.DataLoadPluginApi = new DataLoadPluginApi(_baseUrl + "/master/plugins/dataload", AuthToken, _httpClient);
            this.DataExportPluginApi = new DataExportPluginApi(_baseUrl + "/master/plugins/dataexport", AuthToken, _httpClient);
        }

        public ICaseApiProxy GetCaseApiProxyClient(long CaseID)
        {
            // Builds a new proxy on every call; nothing is cached per case.
            return new CaseApiProxy(_baseUrl, CaseID, this.AuthToken, _httpClient);
        }
    }
}
