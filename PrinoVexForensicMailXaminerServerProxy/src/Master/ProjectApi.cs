/*
 * Extends the shared ProxyBase operations for Project records with a fetch of the server's default
 * project; ServerProxy roots this client at /master/projects.
 */
using PrinoVex.Forensic.DataProvider.Model.Master;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master
{
    public class ProjectApi : ProxyBase<Project>, IProjectApi
    {
        public ProjectApi(string URI, string AuthToken, HttpClient HttpClient) : base(URI, AuthToken, HttpClient)
        {
        }

        async public Task<Project> GetDefaultProject()
        {
            // A fixed sub-route, so no project ID is needed to get the default.
            HttpResponseMessage responseMessage = await this.ExecuteAsync(HttpMethod.Get, "defaultproject");
            return await this.ReadAndDeserializeResponseAsync(responseMessage);
        }
    }
}
