/*
 * Finds WorkloadFolder rows by SourceID or by Path through the inherited Get, on the database
 * chosen by the RepositoryContext given to the constructor.
 */
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class WorkLoadFolderRepository : ScannerResourceBaseRepository<WorkloadFolder>, IWorkLoadFolderRepository
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkLoadFolderRepository(RepositoryContext Context) : base(Context)
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkloadFolder GetBySourceID(string SourceID)
        {
            return base.Get(f => f.SourceID == SourceID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkloadFolder GetByPath(string Path)
        {
            // Path has no unique index, so several folders may match this filter.
            return base.Get(f => f.Path == Path);
        }
    }
}
