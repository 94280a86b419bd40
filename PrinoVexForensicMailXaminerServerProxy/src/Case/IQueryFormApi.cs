using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// The saved query forms of one case on the case server.
    /// </summary>
    public interface IQueryFormApi : IProxy<QueryForm>
    {
    }
}
