using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// Entities found in the evidence (addresses, names, numbers) with their locations.
    /// </summary>
    public interface IEntityMetadataRepository : IDocumentRepository<EntityMetadataItem>
    {
    }
}
