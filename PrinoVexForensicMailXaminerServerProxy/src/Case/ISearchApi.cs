/*
 * Search proxy: runs RuleGroup queries over items of a given WorkloadType, returning a paged list,
 * one item by document ID, or a count.
 */
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.IndexerItems;


namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public interface ISearchApi 
        :IProxy<PrinoVex.Forensic.DataProvider.Model.Case.SearchInstance>
    {
        /// <summary>
        /// TR must derive from BaseItem here, whereas GetItembyID below places no constraint on its
        /// TR.
        /// </summary>
        Task<IPagedList<TR>> Search<TR>(RuleGroup SearchRuleGroup, WorkloadType WorkloadType, PagingParams PagingParams, string IncludeFields, string ExcludeFields, bool Highlight, bool IncludeEmbedded) where TR : BaseItem;

        Task<TR> GetItembyID<TR>(string DocumentID, WorkloadType WorkloadType, string IncludeFields, string ExcludeFields, bool Highlight);

        /// <summary>
        /// The result is typed as object, so callers cast it to the count type they expect.
        /// </summary>
        Task<object> GetCount(RuleGroup RuleGroup, bool IncludeEmbedded);
    } 
}
