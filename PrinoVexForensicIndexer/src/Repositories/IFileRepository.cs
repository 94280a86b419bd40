using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// Loose files of the evidence, searched with their extracted text.
    /// </summary>
    public interface IFileRepository : IDocumentRepository<FileItem>
    {
    }
}
