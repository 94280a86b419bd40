/*
 * Wraps a server's data load job endpoints. Each method sends one HTTP request through the
 * inherited ExecuteAsync, using a path built from an evidence ID, an evidence name or job and task
 * IDs. It then deserializes the response body into a DataLoadJob or DataLoadTask. The URI, auth
 * token and HttpClient are handed unchanged to ProxyBase. The two read methods and the update
 * method turn a non-success status into a ServerProxyException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy;
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case;


namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public class DataLoadJobApi : ProxyBase<DataLoadJob>, IDataLoadJobApi
    {
        public DataLoadJobApi(string URI, string AuthToken, HttpClient HttpClient): base(URI, AuthToken, HttpClient)
        {
        }

        /// <summary>
        /// This function will create a dataload job for a particular evidence
        /// </summary>
        public async Task<DataLoadJob> CreateDataloadJobForEvidence(long EvidenceID)
        {
            // POST with no body; the evidence ID picks the target, so ID 42 gives the path
            // evidences/42.
            var response = await this.ExecuteAsync(HttpMethod.Post, string.Format("evidences/{0}", EvidenceID), null);
            return await this.ReadAndDeserializeResponseAsync<DataLoadJob>(response);
        }

        /// <summary>
        /// This function will fetch the dataload job by evidence.
        /// </summary>
        public async Task<DataLoadJob> GetDataLoadJobByEvidence(long EvidenceID)
        {
            // Same path as creation but with GET, so only the HTTP method separates reading a job
            // from creating one.
            var response = await this.ExecuteAsync(HttpMethod.Get, string.Format("evidences/{0}", EvidenceID), null);
            if (!response.IsSuccessStatusCode)
            {
                // The body is read as text before throwing, so the server's message reaches the
                // caller with the numeric status, such as 404.
                string msg = await this.ReadResponseAsync(response);
                throw new ServerProxyException((int)response.StatusCode, msg);
            }
            return await this.ReadAndDeserializeResponseAsync<DataLoadJob>(response);
        }

        /// <summary>
        /// This function will fetch the dataload job by evidence name.
        /// </summary>
        public async Task<DataLoadJob> GetDataLoadJobByEvidenceName(string EvidenceName)
        {
            var response = await this.ExecuteAsync(HttpMethod.Get, "evidences/byname/" + EvidenceName, null);
            if (!response.IsSuccessStatusCode)
            {
                string msg = await this.ReadResponseAsync(response);
                throw new ServerProxyException((int)response.StatusCode, msg);
            }
            return await this.ReadAndDeserializeResponseAsync<DataLoadJob>(response);
        }


        public async Task<DataLoadTask> UpdateDataLoadTaskAsync(long DataloadJobID, long DataloadTaskID, DataLoadTask DataLoadTask)
        {
            // The task object is the PUT body; job 7 and task 3 give the path 7/tasks/3.
            var response = await this.ExecuteAsync(HttpMethod.Put, string.Format("{0}/tasks/{1}", DataloadJobID, DataloadTaskID), DataLoadTask);
            if (!response.IsSuccessStatusCode)
            {
                string msg = this.ReadResponseAsync(response).Result;
                throw new ServerProxyException((int)response.StatusCode, msg);
            }
            // The response body is deserialized as a DataLoadTask, not as the proxy's DataLoadJob
            // type.
            return await this.ReadAndDeserializeResponseAsync<DataLoadTask>(response);
        }

    }
}
