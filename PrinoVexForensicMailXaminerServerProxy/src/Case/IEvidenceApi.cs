/*
 * Evidence proxy: extends the generic calls with folder reads, either a paged list filtered by a
 * RuleGroup or one folder by its string ID.
 */
using System.Threading.Tasks;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public interface IEvidenceApi : IProxy<global::PrinoVex.Forensic.DataProvider.Model.Case.Evidence>
    {
        Task<IPagedList<FolderItem>> GetFoldersAsync(RuleGroup RuleGroup, PagingParams PagingParams);

        Task<FolderItem> GetFolderAsync(string FolderID);
    }
}
