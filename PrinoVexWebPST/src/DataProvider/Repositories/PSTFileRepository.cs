/*
 * Tracks, by file path, which PST files have been scanned, and finds the active one.
 * MarkScanCompeted reads the record untracked, sets its flag and the file's current last-write
 * time, then saves it through Update on a fresh context.
 */
using System.IO;
using System.Linq;

using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public class PSTFileRepository : BaseRepository<PSTFile>, IPSTFileRepository
    {
        public PSTFileRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName)
        {
        }

        public bool IsScanCompeted(string FilePath)
        {
            // FirstOrDefault gives null for an unknown path, which counts as not scanned.
            PSTFile PSTFileData = GetDbContext().Set<PSTFile>().FirstOrDefault(file => file.FilePath == FilePath);

            return PSTFileData != null && PSTFileData.ScanCompleted;
        }

        public void MarkScanCompeted(string FilePath)
        {
            PSTFile PSTFileData = ((PSTDbContext)GetDbContext()).Set<PSTFile>().FirstOrDefault(file => file.FilePath == FilePath);
            if (PSTFileData == null)
                return;
            PSTFileData.ScanCompleted = true;
            // FileInfo does not throw for a path that no longer exists; LastWriteTime then holds a
            // fixed default date instead of a real time.
            FileInfo FI = new FileInfo(FilePath);
            PSTFileData.LastModificationTime = FI.LastWriteTime;
            Update(PSTFileData);
        }

        public PSTFile GetActiveFile()
        {
            return GetDbContext().Set<PSTFile>().FirstOrDefault(file => file.IsActive == true);
        }
    }
}
