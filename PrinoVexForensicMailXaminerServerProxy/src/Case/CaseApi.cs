/*
 * Fetches the case record with a GET to an empty relative path and deserializes the reply into a
 * Case through helpers inherited from ProxyBase.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public class CaseApi : ProxyBase<PrinoVex.Forensic.DataProvider.Model.Case.Case>, ICaseApi
    {
        public CaseApi(string URI, string AuthToken, System.Net.Http.HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {

        }

        /// <summary>
        /// Method to get the case details
        /// </summary>
        /// <returns>Case</returns>

        public async Task<PrinoVex.Forensic.DataProvider.Model.Case.Case> GetCaseDetails()
        {
            // string.Empty supplies no relative path, unlike the sibling APIs that append segments
            // such as byemailaddress/..., and no body is sent.
            var response = await ExecuteAsync(System.Net.Http.HttpMethod.Get,
                        string.Empty, null, null);

            return await ReadAndDeserializeResponseAsync<PrinoVex.Forensic.DataProvider.Model.Case.Case>(response);
        }
    }
}
