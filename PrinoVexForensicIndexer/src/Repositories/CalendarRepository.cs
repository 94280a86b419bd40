/*
 * Stores calendar items in an Elasticsearch index through NEST and reads attachments back out of
 * them, building on the generic DocumentRepository base. Index creation first registers an ingest
 * pipeline named "attachmentpipeline" that extracts text and metadata from "attachedFile" into
 * "attachment" and then deletes the raw field. Only after that succeeds does the base class create
 * the index. Every insert, single or bulk, sync or async, names that pipeline, so the pipeline has
 * to exist before the first insert. The search members supply per-search-type field lists,
 * highlight fields and a creation-time sort, and fetch one attachment by its nested ID through
 * inner hits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Resources;
using System.Threading.Tasks;
using Nest;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.Exceptions;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Indexer.Analyzers;
using PrinoVex.Forensic.Indexer.Filters;
using PrinoVex.Forensic.Indexer.CharFilters;
using CreateIndexRequest = PrinoVex.Forensic.Common.IndexerParams.CreateIndexRequest;
using IndexerParams = PrinoVex.Forensic.Common.IndexerParams;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public partial class CalendarRepository : DocumentRepository<CalendarItem>, ICalendarRepository
    {
        #region Constructor


        /// <summary>
        /// The body is empty; the settings, case ID and index name all go unchanged to the base
        /// constructor.
        /// </summary>
        public CalendarRepository(IndexerParams.InitializeSettings InitializeSettings
                              , long CaseID
                              , string indexName) : base(InitializeSettings, CaseID, indexName)
        {

        }



        #endregion Constructor

        #region Index
        /// <summary>
        /// A new list is built on each call, so a caller can append sorts without changing later
        /// queries; the single ascending creationTime sort returns the oldest items first.
        /// </summary>
        public override List<ISort> GetDefaultSort()
        {
            var Sorts = new List<ISort>();
            Sorts.Add(new FieldSort() { Field = "creationTime", Order = SortOrder.Ascending });
            return Sorts;
        }

        /// <summary>
        /// Create new index with set of properties and mappings
        /// </summary>
        /// <param name="CreateIndexRequest"></param>
        /// <returns>True: if new index created</returns>
        public override bool CreateIndex(CreateIndexRequest CreateIndexRequest)
        {
            // Putting a pipeline under an existing ID replaces it, so calling CreateIndex again
            // rewrites the pipeline rather than failing. The attachment processor expects base64
            // content in attachedFile and keeps at most 5,000,000 extracted characters.
            // IgnoreMissing lets documents without an attachment pass through. The Remove step
            // drops the raw encoded file after extraction, so only the extracted fields are
            // stored.
            var ResAttachpipeline = GetElasticClient().Ingest.PutPipeline("attachmentpipeline", p => p
                .Description("Extract attachment information including original file")
                .Processors(pr => pr
                    .Attachment<dynamic>(a => a
                        .Field("attachedFile")
                        .IndexedCharacters(5000000) //setting this will help in case of large file containing large number of words
                        .TargetField("attachment")
                        .IgnoreMissing(true)
                        .Properties("content_type", "content_length", "content", "title", "author", "name", "language", "date")
                    )
                    .Remove<dynamic>(rem =>
                    {
                        return rem
                            .Field("attachedFile")
                            .IgnoreMissing(true);
                    })
                )
            );
            // A pipeline failure throws instead of returning false, so no index is created without
            // the pipeline its inserts depend on; callers see IndexCreateFailed.
            if (!ResAttachpipeline.IsValid)
            {
                throw new IndexerException("Failed to create attachment pipeline", new Error(ErrorCode.IndexCreateFailed));
            }
            else
            {
                // The result of the base index creation becomes this method's result.
                return base.CreateIndex(CreateIndexRequest);
            }
        }
        /// <summary>
        /// Create new index with set of properties and mappings
        /// </summary>
        /// <param name="CreateIndexRequest"> </param>
        /// <returns>True: if new index created</returns>
        public override async Task<bool> CreateIndexAsync(CreateIndexRequest CreateIndexRequest)
        {
            // Async twin of CreateIndex with the same pipeline definition; the two definitions are
            // separate copies and both need the same edits.
            var ResAttachpipeline = await GetElasticClient().Ingest.PutPipelineAsync("attachmentpipeline", p => p
                .Description("Extract attachment information including original file")
                .Processors(pr => pr
                    .Attachment<dynamic>(a => a
                        .Field("attachedFile")
                        .IndexedCharacters(5000000) //setting this will help in case of large file containing large number of words
                        .TargetField("attachment")
                        .IgnoreMissing(true)
                        .Properties("content_type", "content_length", "content", "title", "author", "name", "language", "date")
                    )
                    .Remove<dynamic>(rem =>
                    {
                        return rem
                            .Field("attachedFile")
                            .IgnoreMissing(true);
                    })
                )
            );
            if (!ResAttachpipeline.IsValid)
            {
                throw new IndexerException("Failed to create attachment pipeline", new Error(ErrorCode.IndexCreateFailed));
            }
            else
            {
                return await base.CreateIndexAsync(CreateIndexRequest);
            }
        }
        protected override Func<AnalyzersDescriptor, IPromise<IAnalyzers>> GetAnalyzers(CreateIndexRequest CreateIndexRequest)
        {
            // The analyzer definitions come from the request's PSTIndexanalyzers setting.
            return new CalendarItemAnalyzer().SetAnalyzers(CreateIndexRequest.PSTIndexanalyzers);
        }
        protected override Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> GetTokenFilters(CreateIndexRequest indexRequest)
        {
            // Token filters are built from PSTIndexTokenizers, the same request property that the
            // char filters below also read.
            return new CalendarItemTokenFilter().SetTokenFilters(indexRequest.PSTIndexTokenizers);
        }

        protected override Func<CharFiltersDescriptor, IPromise<ICharFilters>> GetCharFilters(CreateIndexRequest indexRequest)
        {
            return new CalendarItemCharFilter().SetCharFilters(indexRequest.PSTIndexTokenizers);
        }

        /// <summary>
        /// AutoMap maps CalendarItem's properties, then the bodies, subject and attachment text get
        /// the extra stemmed sub-field that the ".stemmed" search and highlight fields rely on
        /// (MapCalendarItem; an object mapped here without a name cannot be sent).
        /// </summary>
        protected override Func<TypeMappingDescriptor<CalendarItem>, ITypeMapping> GetFieldMappings()
        {
            return MapCalendarItem;
        }

        public override DefaultSearchFields GetDefaultFieldsForSearch()
        {
            // GeneralSearch, FuzzySearch, WildcardSearch, RegexSearch and ProximitySearch each
            // hold their own copy of the same sixteen item fields and three nested attachment
            // fields. Adding a field to one search type does not add it to the others. StemSearch
            // is narrower: it lists only the .stemmed variants of the body, subject and attachment
            // fields, with no address or name fields.
            var DefaultSearchFields = new DefaultSearchFields()
            {
                GeneralSearch = new FieldList()
                {
                    Fields = new string[] { "body", "rTFBody", "hTMLBody", "organizer", "to", "cC", "bCC", "location", "optionalAttendees", "requiredAttendees","resources","subject","receivedByName","receivedOnBehalfOfName","sentOnBehalfOfEmailAddress","sentOnBehalfOfName" },
                    AdditionalNestedFields = new string[] {  "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" }
                },
                FuzzySearch = new FieldList()
                {
                    Fields = new string[] { "body", "rTFBody", "hTMLBody", "organizer", "to", "cC", "bCC", "location", "optionalAttendees", "requiredAttendees", "resources", "subject", "receivedByName", "receivedOnBehalfOfName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName" },
                    AdditionalNestedFields = new string[] {  "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" }
                },
                WildcardSearch = new FieldList()
                {
                    Fields = new string[] { "body", "rTFBody", "hTMLBody", "organizer", "to", "cC", "bCC", "location", "optionalAttendees", "requiredAttendees", "resources", "subject", "receivedByName", "receivedOnBehalfOfName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName" },
                    AdditionalNestedFields = new string[] {  "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" }
                },
                RegexSearch = new FieldList()
                {
                    Fields = new string[] { "body", "rTFBody", "hTMLBody", "organizer", "to", "cC", "bCC", "location", "optionalAttendees", "requiredAttendees", "resources", "subject", "receivedByName", "receivedOnBehalfOfName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName" },
                    AdditionalNestedFields = new string[] {  "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" }
                },
                ProximitySearch = new FieldList()
                {
                    Fields = new string[] { "body", "rTFBody", "hTMLBody", "organizer", "to", "cC", "bCC", "location", "optionalAttendees", "requiredAttendees", "resources", "subject", "receivedByName", "receivedOnBehalfOfName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName" },
                    AdditionalNestedFields = new string[] {  "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" }
                },
                StemSearch = new FieldList()
                {
                    Fields = new string[] { "body.stemmed", "hTMLBody.stemmed", "rTFBody.stemmed", "subject.stemmed" },
                    AdditionalNestedFields = new string[] {  "nAttachments.fileName.stemmed", "nAttachments.AttachmentEntry.content.stemmed", "nAttachments.ocrText.stemmed" }
                },
            };
            return DefaultSearchFields;
        }

        protected override List<string> GetDefaultHighlightFields()
        {
            // Joins the plain fields and the stemmed fields into one list so that hits from either
            // kind of search can be highlighted; attachment text is highlighted through
            // nAttachments.data and its stemmed form, not through the AttachmentEntry.content path
            // used for searching.
            return new List<string>() { "body", "rTFBody", "hTMLBody", "organizer", "to", "cC", "bCC", "location", "optionalAttendees", "requiredAttendees", "resources", "subject", "receivedByName", "receivedOnBehalfOfName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName", "nAttachments.fileName", "nAttachments.data", "body.stemmed", "hTMLBody.stemmed", "rTFBody.stemmed", "subject.stemmed", "nAttachments.fileName.stemmed", "nAttachments.data.stemmed" };
        }
        #endregion
        #region Insert
        /// <summary>
        /// Insert new document into index
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>True: If success false otherwise</returns>
        public override bool Insert(CalendarItem entity)
        {
            var Client = GetElasticClient();
            // The attachment pipeline runs on the server before storage, so the stored document
            // holds the extracted attachment fields rather than attachedFile.
            var InsdocRes = Client.Index(entity, i => i
                                        .Index(_indexName)
                                        .Pipeline("attachmentpipeline")
                                        );
            // IsValid is false for server errors and transport failures alike, so false gives no
            // hint of which one occurred.
            return (InsdocRes != null && InsdocRes.IsValid);
        }
        /// <summary>
        /// Index new documents into index
        /// </summary>
        /// <param name="entityList"></param>
        /// <returns>True: If success false otherwise</returns>
        public override bool Insert(IEnumerable<CalendarItem> entityList)
        {
            // All documents go into one bulk request, so the whole list is sent in a single call
            // however large it is.
            var insVar = new BulkDescriptor();
            foreach (var document in entityList)
            {
                // The bulk path indexes as dynamic; NEST 7 has no document types, so none is set.
                insVar.Index<dynamic>(b => b
                    .Index(_indexName)
                    .Pipeline("attachmentpipeline")
                      .Document(document)
                );
            }
            var EITClient = GetElasticClient();
            // The list is enumerated once, above, before this single Bulk call.
            var InsdocsRes = EITClient.Bulk(insVar);
            // NEST reports a bulk response as invalid when any item fails, so one rejected
            // document makes this return false even though the other documents may have been
            // indexed.
            return (InsdocsRes != null && InsdocsRes.IsValid);
        }
        /// <summary>
        /// Index new document into index
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>True: If success false otherwise</returns>
        public override async Task<bool> InsertAsync(CalendarItem entity)
        {
            var Client = GetElasticClient();
            // Async counterpart of the single-document Insert, with the same index and pipeline.
            var InsdocRes = await Client.IndexAsync(entity, i => i
                                    .Index(_indexName)
                                    .Pipeline("attachmentpipeline")
                                    );
            return (InsdocRes != null && InsdocRes.IsValid);
        }
        /// <summary>
        /// Index new documents into index
        /// </summary>
        /// <param name="entityList"></param>
        /// <returns>True: If success false otherwise</returns>
        public async override Task<bool> InsertAsync(IEnumerable<CalendarItem> entityList)
        {
            var insVar = new BulkDescriptor();
            foreach (var document in entityList)
            {
                // Same as the synchronous bulk insert.
                insVar.Index<dynamic>(b => b
                    .Index(_indexName)
                    .Pipeline("attachmentpipeline")
                      .Document(document)
                );
            }
            var EITClient = GetElasticClient();
            // Same all-or-false result as the synchronous bulk insert: one failed item gives false
            // while the others may still be stored.
            var InsdocsRes = await EITClient.BulkAsync(insVar);
            return (InsdocsRes != null && InsdocsRes.IsValid);
        }
        #endregion
        #region Search
        /// <summary>
        /// Get an attachment identified by the given attachment ID
        /// </summary>
        /// <param name="AttachmentID">Unique Attachment ID for which the attachmetns is to fetched</param>
        /// <returns></returns>
        public AttachmentItem GetAttachment(string AttachmentID)
        {
            var client = GetElasticClient();
            // Each call costs an extra existence request, and a missing index raises IndexNotFound
            // instead of returning null.
            if (!client.Indices.Exists(this._indexName).Exists)
                throw new IndexerException("Index Not Exists", new Error(ErrorCode.IndexNotFound));
            // One nested rule matching nAttachments.ID exactly as given; a null AttachmentID
            // throws at the ToString call after the existence check has already run.
            var filter = new RuleGroup
            {
                Rules = new List<Rule>
                {
                    new Rule()
                    {
                        Field = "nAttachments.ID",
                        Value = AttachmentID.ToString(),
                        SearchType = SearchType.General,
                        IsNestedField = true
                    }
                }

            };
            // The search is typed as AttachmentItem, but only the inner hits of each result are
            // read below; the top-level documents are not used.
            var request = new SearchRequest<AttachmentItem>(Indices.Index(_indexName))
            {
                Query = new QueryBuilder().
                                SetFilter(filter).
                                Build()
            };
            var SearchRes = client.Search<AttachmentItem>(request);
            // Stays null when no calendar item matches, which is how callers learn that the
            // attachment is absent.
            AttachmentItem Attachmentitem = null;
            // If several calendar items carry the same attachment ID, each pass overwrites the
            // result, so the attachment from the last hit in the returned page wins.
            foreach (var item in SearchRes.Hits)
            {
                // The inner-hits dictionary is indexed by the attachment ID string; a hit without
                // that key throws KeyNotFoundException, and an empty inner-hit list makes
                // ElementAt(0) throw.
                var innerhits = item.InnerHits[AttachmentID.ToString()].Documents<AttachmentItem>();
                Attachmentitem = innerhits.ElementAt(0);
            }
            return Attachmentitem;
        }
        /// <summary>
        /// Get an attachment identified by the given attachment ID
        /// </summary>
        /// <param name="AttachmentID">Unique Attachment ID for which the attachmetns is to fetched</param>
        /// <returns></returns>
        public async Task<AttachmentItem> GetAttachmentItemAsync(string AttachmentID)
        {
            // Follows GetAttachment step by step, with the same exceptions, null-on-no-match and
            // last-hit-wins behaviour; only the search itself is awaited.
            var client = GetElasticClient();
            // The existence check here is the synchronous call, so it blocks the calling thread
            // before the awaited search runs.
            if (!client.Indices.Exists(this._indexName).Exists)
                throw new IndexerException("Index Not Exists", new Error(ErrorCode.IndexNotFound));
            var filter = new RuleGroup
            {
                Rules = new List<Rule>
                {
                    new Rule()
                    {
                        Field = "nAttachments.ID",
                        Value = AttachmentID.ToString(),
                        SearchType = SearchType.General,
                        IsNestedField = true
                    }
                }

            };
            var request = new SearchRequest<AttachmentItem>(Indices.Index(_indexName))
            {
                Query = new QueryBuilder().
                                SetFilter(filter).
                                Build()
            };

            var SearchRes = await client.SearchAsync<AttachmentItem>(request);

            AttachmentItem Attachmentitem = null;
            foreach (var item in SearchRes.Hits)
            {
                // Reads the first inner hit stored under the attachment ID key, as in
                // GetAttachment.
                var innerhits = item.InnerHits[AttachmentID.ToString()].Documents<AttachmentItem>();
                Attachmentitem = innerhits.ElementAt(0);
            }
            return Attachmentitem;
        }
        #endregion
    }
}
