/*
 * Finds one attachment nested inside calendar documents in an Elasticsearch index and indexes
 * calendar items one at a time or in bulk. All three methods use the client from GetElasticClient
 * and the repository's _indexName, and both write paths send documents through the
 * "attachmentpipeline" ingest pipeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nest;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.Exceptions;

using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public partial class CalendarRepository : DocumentRepository<CalendarItem>, ICalendarRepository
    {
        public async Task<AttachmentItem> GetAttachment(string AttachmentID)
        {
            ElasticClient elasticClient = GetElasticClient();
            // The existence check runs before any query is built, so a missing index surfaces as
            // an IndexerException with IndexNotFound.
            if (!elasticClient.Indices.Exists(_indexName).Exists)
            {
                throw new IndexerException("Index Not Exists", new Error(ErrorCode.IndexNotFound));
            }
            RuleGroup ruleGroup = new RuleGroup
            {
                Rules = new List<Rule>
                {
                    new Rule
                    {
                        // Flagged as nested so the match is made against individual attachment
                        // entries, not the flattened array.
                        Field="nAttachments.ID",
                        Value=AttachmentID.ToString(),
                        SearchType=SearchType.Equals,
                        IsNestedField=true
                    }
                }
            };
            QueryBuilder queryBuilder = new QueryBuilder();
            ISearchRequest request = new SearchRequest<AttachmentItem>(Indices.Index(_indexName))
            {
                Query = queryBuilder.SetFilter(ruleGroup).Build()
            };
            ISearchResponse<AttachmentItem> searchResponse = await elasticClient.SearchAsync<AttachmentItem>(request);
            AttachmentItem at = null;
            // When several documents match, each pass overwrites at, so the last hit wins; with no
            // hits the method returns null.
            foreach (var item in searchResponse.Hits)
            {
                IEnumerable<AttachmentItem> Documents = item.InnerHits[AttachmentID.ToString()].Documents<AttachmentItem>();
                at = Documents.ElementAt(0);
            }
            return at;
        }
        public async Task<bool> AddEntity(CalendarItem entity)
        {
            // Using entity.ID as the document id means indexing the same item again replaces it; a
            // null response yields false.
            return (await GetElasticClient().IndexAsync(entity, (IndexDescriptor<CalendarItem> i) => i.Index(_indexName).Pipeline("attachmentpipeline").Id(entity.ID)))?.IsValid ?? false;
        }
        public async Task<bool> AddEntities(IEnumerable<CalendarItem> entityList)
        {
            BulkDescriptor bulkDescriptor = new BulkDescriptor();
            foreach (CalendarItem document in entityList)
            {
                // Each item becomes its own index operation in one bulk request, keyed by its ID
                // like AddEntity.
                bulkDescriptor.Index<object>((BulkIndexDescriptor<object> d) => d.Index(_indexName).Document(document).Pipeline("attachmentpipeline").Id(document.ID));
            }
            return (await GetElasticClient().BulkAsync(bulkDescriptor))?.IsValid ?? false;
        }

    }
}
