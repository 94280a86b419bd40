using Microsoft.AspNetCore.JsonPatch;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// Project API
    /// </summary>
    public class ProjectApi : ProxyBase<Project>, IProjectApi
    {
        /// <summary>
        /// <see cref="ProjectApi"/>
        /// </summary>
        /// <param name="URI"><see cref="IProxy{TModel}.URI"/></param>
        /// <param name="AuthToken"><see cref="IHttpProxy.AuthToken"/></param>
        public ProjectApi(string URI, string AuthToken, System.Net.Http.HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {
        }
    }
}
