/*
 * Records an exported item against an export job by POSTing it to {JobID}/items and deserializing
 * the server's reply as ExportItems. The async method and its blocking twin send the identical
 * request, and neither inspects the status code itself before deserializing.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public class DataExportJobApi : ProxyBase<DataExportJob>, IDataExportJobApi
    {
        public DataExportJobApi(string URI, string AuthToken, System.Net.Http.HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {

        }

        /// <summary>
        /// To insert the exported item details into exports repository (exportstracker)
        /// </summary>
        /// <param name="JobID">Export Job ID</param>
        /// <param name="Item">Export Item</param>
        /// <returns>Export Item details - ExportItems</returns>
        public async Task<ExportItems> InsertItemsToExportTrackerRepoAsync(long JobID, ExportItems Item)
        {
            // Item is passed to ExecuteAsync as the request body; for JobID 42 the path becomes
            // 42/items.
            var response = await ExecuteAsync(System.Net.Http.HttpMethod.Post,
                        $"{JobID}/items", Item, null);

            return await ReadAndDeserializeResponseAsync<ExportItems>(response);
        }

        public ExportItems InsertItemsToExportTrackerRepo(long JobID, ExportItems Item)
        {
            // Waits on .Result, blocking the caller; a failure inside the task surfaces as
            // AggregateException.
            var response = ExecuteAsync(System.Net.Http.HttpMethod.Post,
                        $"{JobID}/items", Item, null).Result;

            return ReadAndDeserializeResponseAsync<ExportItems>(response).Result;
        }
    }
}
