/*
 * Tracks scan progress for MBOX file rows, finding each one by an exact match on FilePath. Marking
 * a file as scanned also stores the file's current last-write time from disk. The row is then
 * saved through the base Update.
 */
using PrinoVex.Web.MBOX.DataProvider.Model;
using System.Linq;
using System.IO;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    public class MBOXFileRepository : BaseRepository<MBOXFile>, IMBOXFileRepository
    {
        public MBOXFileRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName)
        {
        }
        public bool IsScanCompeted(string FilePath)
        {
            MBOXFile file = this.GetDbContext().Set<MBOXFile>().FirstOrDefault(file_ => file_.FilePath == FilePath);

            // A path with no matching row counts as not scanned.
            return file != null && file.ScanCompleted;
        }

        public void MarkScanCompeted(string FilePath)
        {
            MBOXFile file = ((MBOXDbContext)this.GetDbContext()).Set<MBOXFile>().FirstOrDefault(file_ => file_.FilePath == FilePath);
            // A path with no row is ignored, and the disk is not read.
            if (file == null)
                return;
            file.ScanCompleted = true;

            FileInfo fileInfo = new FileInfo(FilePath);
            file.LastModificationTime = fileInfo.LastWriteTime;

            this.Update(file);
        }

        public MBOXFile GetActiveFile()
        {
            // If no row is active this returns null.
            MBOXFile mBoxFile = this.GetDbContext().Set<MBOXFile>().FirstOrDefault(file => file.IsActive == true);
            return mBoxFile;
        }
    }
}
