/*
 * Persists UnprocessedItemsLog entries, adding nothing to its base; all reads and writes come from
 * BaseCaseContextRepository over the case context.
 */
namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    using Common;
    using Model.Case;
    using Microsoft.EntityFrameworkCore;

    public class UnprocessedItemsLogRepository : BaseCaseContextRepository<UnprocessedItemsLog>, IUnprocessedItemsLogRepository
    {
        public UnprocessedItemsLogRepository(CaseDataProviderContext CaseDataProviderContext):base(CaseDataProviderContext)
        {        }
    }
}
