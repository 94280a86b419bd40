using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// The tags of one case on the case server.
    /// </summary>
    public interface ITagApi : IProxy<Tag>
    {
    }
}
