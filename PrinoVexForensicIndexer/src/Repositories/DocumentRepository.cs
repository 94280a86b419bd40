/*
 * Lists the distinct values of one field across the nested entities of documents in a case index,
 * using Elasticsearch through the NEST client. GetEntities first checks that the index exists. It
 * then searches the alias, with the main query built from the active rule group and a nested
 * filter built from the entity-type rule group. Finally it reads the term keys out of a
 * three-level aggregation.
 */
using Nest;
using IndexerParams = PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.Exceptions;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public class DocumentRepository<T> : IndexerBaseRepository<T>, IDocumentRepository<T> where T : BaseItem
    {
        public DocumentRepository(IndexerParams.InitializeSettings InitializeSettings, Int64 CaseID, string indexName)
            : base(InitializeSettings, CaseID, indexName)
        {
        }
       
        public List<String> GetEntities(string DistinctField, RuleGroup ActiveSearchRuleGroup, RuleGroup EntityTypeFilter)
        {
            ElasticClient ElasticClient = GetElasticClient();
            // The existence check uses _indexName while the search below targets _alias; a missing
            // index raises IndexAlreadyDeletedError.
            if (!ElasticClient.Indices.Exists(_indexName).Exists)
            {
                throw new IndexerException($"Index {_indexName} does not exist", new Error(ErrorCode.IndexAlreadyDeletedError));
            }

            ISearchRequest<T> searchRequest = new SearchRequest<T>(Indices.Index(_alias));             
            searchRequest.Sort = GetDefaultSort();
            // Size zero returns no document hits, since only the aggregation buckets are read.
            searchRequest.Size = 0;

            IQueryBuilder queryBuilder = new QueryBuilder();
            DefaultSearchFields defaultSearchFields = GetDefaultFieldsForSearch();
            // Default search fields are applied only when some are defined; otherwise the builder
            // keeps its own defaults.
            if (defaultSearchFields != null)
                queryBuilder = queryBuilder.SetDefaultSearchFields(defaultSearchFields);

            QueryContainer qc = queryBuilder.SetFilter(ActiveSearchRuleGroup).Build();
            searchRequest.Query = qc;

            IQueryBuilder entityQueryBuilder = new QueryBuilder();
            QueryContainer entityQuery = entityQueryBuilder.SetFilter(EntityTypeFilter).Build();

            // The nesting order matters: the entities path scope, then the entity-type filter,
            // then the terms on DistinctField, which must be a field under entities. At most 10000
            // distinct values come back.
            searchRequest.Aggregations = new NestedAggregation("entitiesAggregation")
            {
                Path = "entities",
                Aggregations = new FilterAggregation("entityFilterAggregation")
                {
                    Filter = entityQuery,
                    Aggregations = new TermsAggregation("distinctEntities")
                    {
                        Field = new Field(DistinctField),
                        Size = 10000
                    }
                }
            };

            ISearchResponse<T> response = ElasticClient.Search<T>(searchRequest);
            if(response == null || !response.IsValid)
            {
                throw new IndexerException($"Error Searching", new Error(ErrorCode.QueryExecutionError));
            }

            // These names must match the ones given to the aggregations above, or the lookups find
            // nothing.
            var nested = response.Aggregations.Nested("entitiesAggregation");
            var filtered = nested.Filter("entityFilterAggregation");
            var terms = filtered.Terms("distinctEntities");

            // Yields an empty list when no entity passes both filters.
            return terms.Buckets.Select(x => x.Key).ToList();
        }        
    }
}
