/*
 * Persists Tag entities with no members of its own; all data access is inherited from
 * BaseCaseContextRepository.
 */
namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    using Common;
    using Model.Case;

    public class TagRepository : BaseCaseContextRepository<Tag>, ITagRepository
    {
        public TagRepository(CaseDataProviderContext CaseDataProviderContext):base(CaseDataProviderContext)
        {        }
    }
}
