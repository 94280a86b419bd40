using PrinoVex.Forensic.DataProvider.Model.Master;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master
{
    /// <summary>
    /// The export plugins registered on the case server.
    /// </summary>
    public interface IDataExportPluginApi : IProxy<DataExportPlugin>
    {
    }
}
