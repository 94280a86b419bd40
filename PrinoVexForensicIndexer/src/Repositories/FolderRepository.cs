/*
 * Stores folder items in Elasticsearch, reusing the shared document repository and changing only
 * how folder fields are mapped.
 */
using Nest;
using System;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public class FolderRepository : DocumentRepository<FolderItem>, IFolderRepository
    {
        public FolderRepository(InitializeSettings InitializeSettings, long CaseID, string indexName) : base(InitializeSettings, CaseID, indexName) { }

        protected override Func<TypeMappingDescriptor<FolderItem>, ITypeMapping> GetFieldMappings()
        {
            // AutoMap infers fields from FolderItem; ParentFolderID is then overridden as a
            // keyword, so it is matched only as an exact value.
            return m => m.AutoMap().Properties(p => p.Keyword(text => text.Name(n => n.ParentFolderID)));
        }
    }
}
