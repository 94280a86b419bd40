using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// Chat messages recovered from messenger databases.
    /// </summary>
    public interface IChatRepository : IDocumentRepository<ChatItem>
    {
    }
}
