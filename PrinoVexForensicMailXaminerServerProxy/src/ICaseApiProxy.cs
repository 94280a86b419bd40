/*
 * Groups the per-case API proxies behind read-only properties, so one object hands out search,
 * tag, case, evidence, custodian, log, export and data-load clients.
 * IServerProxy.GetCaseApiProxyClient returns one of these for a case ID.
 */
using System.Net.Http;
using Microsoft.Extensions.Primitives;
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public interface ICaseApiProxy
    {
        ISearchApi SearchApi { get; }

        ITagApi TagApi { get; }

        ICaseApi CaseApi { get; }

        IEvidenceApi EvidenceApi { get; }

        ICustodianApi CustodianApi { get; }

        IUnprocessedItemsLogApi UnprocessedItemsLogApi { get; }

        IDataExportJobApi DataExportJobApi { get; }

        IDataLoadJobApi DataLoadJobApi { get; }
    }
}
