/*
 * Gives access to the per-case server APIs. It builds one client per resource area of a single
 * case. Every client is rooted under the case's own URL and shares the caller's token and
 * HttpClient.
 */
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public class CaseApiProxy : ICaseApiProxy
    {
        public IDataLoadJobApi DataLoadJobApi { get; private set; }
        public IDataExportJobApi DataExportJobApi { get; private set; }
        public IUnprocessedItemsLogApi UnprocessedItemsLogApi { get; private set; }
        public ICustodianApi CustodianApi { get; private set; }
        public IEvidenceApi EvidenceApi { get; private set; }
        public ICaseApi CaseApi { get; private set; }
        public ITagApi TagApi { get; private set; }
        public ISearchApi SearchApi { get; private set; }

        /// <summary>
        /// Each URL is baseUrl, then "/cases/", the CaseID, then a suffix. For example, baseUrl
        /// "api" with CaseID 42 gives "api/cases/42/tags" for TagApi.
        /// </summary>
        public CaseApiProxy(string baseUrl, long CaseID, string AuthToken, HttpClient HttpClient)
        {
            DataLoadJobApi = new DataLoadJobApi($"{baseUrl}/cases/{CaseID}/dataloadjobs", AuthToken, HttpClient);
            DataExportJobApi = new DataExportJobApi($"{baseUrl}/cases/{CaseID}/dataexportjobs", AuthToken, HttpClient);
            // The path segments are passed exactly as written, so the mixed casing here and on
            // SearchApi reaches the server unchanged.
            UnprocessedItemsLogApi = new UnprocessedItemsLogApi($"{baseUrl}/cases/{CaseID}/UnprocessedItemsLog", AuthToken, HttpClient);
            CustodianApi = new CustodianApi($"{baseUrl}/cases/{CaseID}/custodians", AuthToken, HttpClient);
            EvidenceApi = new EvidenceApi($"{baseUrl}/cases/{CaseID}/evidences", AuthToken, HttpClient);
            // CaseApi gets the case root itself, with no suffix.
            CaseApi = new CaseApi($"{baseUrl}/cases/{CaseID}", AuthToken, HttpClient);
            TagApi = new TagApi($"{baseUrl}/cases/{CaseID}/tags", AuthToken, HttpClient);
            SearchApi = new SearchApi($"{baseUrl}/cases/{CaseID}/Search", AuthToken, HttpClient);
        }
    }
}
