/*
 * Unprocessed-items log proxy: beside the single-entity CreateAsync from IProxy, adds an overload
 * that takes a list of log entries and returns a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public interface IUnprocessedItemsLogApi : IProxy<global::PrinoVex.Forensic.DataProvider.Model.Case.UnprocessedItemsLog>
    {
        Task<List<global::PrinoVex.Forensic.DataProvider.Model.Case.UnprocessedItemsLog>> CreateAsync(List<global::PrinoVex.Forensic.DataProvider.Model.Case.UnprocessedItemsLog> UnprocessedItemsLogs);
    }
}
