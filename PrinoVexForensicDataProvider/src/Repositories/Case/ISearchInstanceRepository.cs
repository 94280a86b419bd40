/*
 * Extends the base search-instance repository with three asynchronous operations, each taking a
 * whole SearchInstance object and returning no value.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public interface ISearchInstanceRepository : IBaseRepository<SearchInstance>
    {
        Task OpenSearchAsync(SearchInstance searchInstance);
        Task CloseSearchAsync(SearchInstance searchInstance);
        Task SetSearchInstanceIsSelectedAsync(SearchInstance searchInstance);
    }
}
