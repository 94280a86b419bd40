/*
 * Adds scan tracking for each PST file, keyed by a source identifier, and retrieval of the active
 * PST file.
 */
using System.Linq.Expressions;
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public interface IPSTFileRepository : IBaseRepository<PSTFile>
    {
        bool IsScanCompeted(string SourceID);
        void MarkScanCompeted(string SourceID);
        PSTFile GetActiveFile();
    }
}
