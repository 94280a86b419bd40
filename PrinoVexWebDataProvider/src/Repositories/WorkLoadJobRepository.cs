/*
 * Provides WorkLoadJob records by handing the given context to BaseWorkLoadTypeRepository, adding
 * no members of its own.
 */
using PrinoVex.Web.DataProvider.Model.Resource;

namespace PrinoVex.Web.DataProvider.Repositories
{
	public class WorkLoadJobRepository : BaseWorkLoadTypeRepository<WorkLoadJob>, IWorkLoadJobRepository
	{
		public WorkLoadJobRepository(ResourceWorkLoadDataProviderContext UserDataProviderContext) : base(UserDataProviderContext)
		{
		}
	}
}
