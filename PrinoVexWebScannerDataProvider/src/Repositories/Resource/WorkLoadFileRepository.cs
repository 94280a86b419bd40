/*
 * Finds WorkLoadFile rows by SourceID or by Path through the inherited Get. The database it reads
 * is chosen by the RepositoryContext passed to the constructor.
 */
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class WorkLoadFileRepository : ScannerResourceBaseRepository<WorkLoadFile>, IWorkLoadFileRepository
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkLoadFileRepository(RepositoryContext Context) : base(Context)
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkLoadFile GetBySourceID(string SourceID)
        {
            // SourceID carries a unique index, so at most one row can match this filter.
            return base.Get(f => f.SourceID == SourceID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkLoadFile GetByPath(string Path)
        {
            return base.Get(f => f.Path == Path);
        }
    }
}
