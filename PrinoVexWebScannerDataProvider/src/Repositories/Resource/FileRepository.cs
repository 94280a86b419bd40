using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using File = PrinoVex.Web.ScannerDataProvider.Model.Resource.File;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class FileRepository : ScannerResourceBaseRepository<File>, IFileRepository
    {
        public FileRepository(RepositoryContext Context) : base(Context)
        {
        }
        /// <summary>
        /// True only when the record exists and its status is exactly Completed; a missing ID gives
        /// false.
        /// </summary>
        public bool IsCompeted(long ID)
        {
            return GetExists(File => (File.ID == ID) && (File.ScanStatus == ExecutionStatus.Completed));
        }
        public void MarkExecutionStatus(long ID, ExecutionStatus ExecutionStatus)
        {
            // Does nothing when no record matches the ID.
            var File = GetByID(ID);
            if (File != null)
            {
                // Queries are untracked, so the status change is persisted only by the explicit
                // update that follows.
                File.ScanStatus = ExecutionStatus;
                Update(File);
            }
        }
        
    }
}
