using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// Folders of the case's evidences, one index for all workloads.
    /// </summary>
    public interface IFolderRepository : IDocumentRepository<FolderItem>
    {
    }
}
