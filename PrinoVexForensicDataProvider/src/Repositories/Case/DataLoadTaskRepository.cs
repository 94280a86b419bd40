/*
 * Repository for DataLoadTask entities in the case context; apart from its constructor, all
 * behaviour comes from BaseCaseContextRepository.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class DataLoadTaskRepository : BaseCaseContextRepository<DataLoadTask>, IDataLoadTaskRepository
    {
        public DataLoadTaskRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    }
}
