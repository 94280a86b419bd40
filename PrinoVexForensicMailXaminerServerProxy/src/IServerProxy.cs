/*
 * Server-wide entry point: auth token, project and plugin APIs, and a factory returning a
 * case-scoped API set per case ID.
 */
using PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public interface IServerProxy
    {
        string AuthToken { get; }

        ICaseApiProxy GetCaseApiProxyClient(long CaseID);

        IProjectApi ProjectApi { get; }

        IDataLoadPluginApi DataLoadPluginApi { get; }

        IDataExportPluginApi DataExportPluginApi { get; }
    }
}
