using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// SMS messages recovered from phone databases.
    /// </summary>
    public interface ISmsRepository : IDocumentRepository<SmsItem>
    {
    }
}
