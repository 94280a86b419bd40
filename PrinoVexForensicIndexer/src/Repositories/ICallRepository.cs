using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// Call records recovered from messenger databases.
    /// </summary>
    public interface ICallRepository : IDocumentRepository<CallItem>
    {
    }
}
