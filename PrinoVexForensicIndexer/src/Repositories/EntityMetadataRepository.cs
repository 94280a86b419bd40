/*
 * Stores entity metadata items through the base document repository, with a custom index field
 * mapping.
 */
namespace PrinoVex.Forensic.Indexer.Repositories
{
    using Common.IndexerParams;
    using Nest;
    using IndexerItems;
    using System;

    public class EntityMetadataRepository : DocumentRepository<EntityMetadataItem>, IEntityMetadataRepository
    {
        public EntityMetadataRepository(InitializeSettings InitializeSettings, long CaseID, string indexName) : base(InitializeSettings, CaseID, indexName)
        {
        }

        /// <summary>
        /// AutoMap infers fields from the item's properties, then Entity is overridden as a
        /// keyword, so it is matched as one exact value rather than as analyzed text.
        /// </summary>
        protected override Func<TypeMappingDescriptor<EntityMetadataItem>, ITypeMapping> GetFieldMappings() =>
            m =>
                m.AutoMap().Properties(p =>

                    p.Keyword(t => 
						t.Name(n => n.Entity)
					)
                );
    }
}
