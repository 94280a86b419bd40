/*
 * Stores mail items in one Elasticsearch index and runs each attachment's data through an ingest
 * pipeline that writes the extracted text into that attachment's entry. Creating the index first
 * registers that pipeline and then hands over to the base class. The analyzer, token filter, char
 * filter and mapping overrides refer to each other only by string name: mappings name analyzers,
 * and analyzers name filters, that must be defined under exactly the same spelling. Mails are
 * indexed one at a time or in bulk, each through the pipeline and under its own ID. Attachments
 * are read back by ID through a nested query on the mails and its inner hits.
 */
using Nest;
using CreateIndexRequest = PrinoVex.Forensic.Common.IndexerParams.CreateIndexRequest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.Exceptions;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// _indexName, _initializeSettings, _logger and GetElasticClient are inherited members, not
    /// declared here.
    /// </summary>
    public class EmailRepository : DocumentRepository<MailItem>, IEmailRepository
    {
        /// <summary>
        /// Keeps no state of its own, and all three arguments go straight to the base constructor.
        /// </summary>
        public EmailRepository(InitializeSettings InitializeSettings,long CaseID,string indexName) : base(InitializeSettings,CaseID,indexName)
        {
            
        }

        public override List<ISort> GetDefaultSort()
        {
            // A new list is built on each call, so a caller that adds more sorts changes only its
            // own copy. The one sort puts the earliest receivedDateTime first.
            List<ISort> defaultSort = new List<ISort>();
            defaultSort.Add(new FieldSort
            {
                Field = "receivedDateTime",
                Order = SortOrder.Ascending
            });
            return defaultSort;
        }

        public override bool CreateIndex(CreateIndexRequest CreateIndexRequest)
        {
            // Inside the pipeline, Foreach visits each element of NAttachments, and the attachment
            // processor reads that element's data field. IndexedCharacters(-1) removes the limit
            // on how many characters are extracted. IgnoreMissing skips elements without data, and
            // IgnoreFailure lets the mail be indexed even when extraction fails, which leaves that
            // attachment without extracted text.
            var client = GetElasticClient();
            // Registers the ingest pipeline under the fixed name "attachmentpipeline". Every
            // Insert and InsertAsync overload sends documents through this name, so the pipeline
            // must exist before any mail is indexed. Putting it again under the same name replaces
            // the stored definition.
            PutPipelineResponse response = client.Ingest.PutPipeline("attachmentpipeline", p => p.Processors(pp => pp.Foreach<MailItem>(fe => fe.Field(f => f.NAttachments).Processor(fep => fep.Attachment<Nest.Attachment>(a => a.IgnoreMissing().Field("_ingest._value.data").TargetField("_ingest._value.AttachmentEntry").IndexedCharacters(-1).IgnoreFailure())))));
            // An invalid response throws IndexerException with Indexer_Unable_to_Initialize rather
            // than returning false.
            if (!response.IsValid)
                throw new IndexerException("Failed to create attachment pipeline", new PrinoVex.Forensic.Common.Error(ErrorCode.Indexer_Unable_to_Initialize));

            // The pipeline is created first, so a pipeline failure throws before any index exists.
            return base.CreateIndex(CreateIndexRequest); 
        }

        public override async Task<bool> CreateIndexAsync(CreateIndexRequest CreateIndexRequest)
        {
            // The processor options are chained in a different order than in CreateIndex but set
            // the same values, so both methods register the same pipeline.
            var client = GetElasticClient();
            // Counterpart of the synchronous pipeline setup, under the same pipeline name.
            // Extracted text is written to the "_ingest._value.AttachmentEntry" target named here.
            PutPipelineResponse response = await client.Ingest.PutPipelineAsync("attachmentpipeline", p => p.Processors(pp => pp.Foreach<MailItem>(
                                                                                                                                            fe => fe.Field(f => f.NAttachments).Processor(
                                                                                                                                            fep => fep.Attachment<Nest.Attachment>(
                                                                                                                                            a => a.Field("_ingest._value.data").TargetField("_ingest._value.AttachmentEntry").IndexedCharacters(-1).IgnoreMissing().IgnoreFailure())))));
            if (!response.IsValid)
                throw new IndexerException("Failed to create attachment pipeline", new PrinoVex.Forensic.Common.Error(ErrorCode.Indexer_Unable_to_Initialize));

            // Same order as CreateIndex: the pipeline must succeed before the index is created.
            return await base.CreateIndexAsync(CreateIndexRequest); 
        }

        /// <summary>
        /// Returns a function rather than the analyzers themselves, so the language filters are
        /// fetched and extended only when that function runs on the descriptor.
        /// </summary>
        protected override Func<AnalyzersDescriptor, IPromise<IAnalyzers>> GetAnalyzers(CreateIndexRequest CreateIndexRequest)
        {
            return (analyzer) =>
            {
                // "lowercase" and "trim" are appended after the language-specific token filters,
                // so they run after them in every analyzer built from this list. Each analyzer
                // copies the list into a new List, so its own extra filters never leak into the
                // shared list.
                AnalyzerFilter analyzerFilters = GetLanguageSpecificAnalyzerFilters(CreateIndexRequest.analyzer);
                // Each analyzer appends its own filters to the end of its copy of this list. For
                // "stemmer_edge_ngrammed" the chain is the language filters, lowercase and trim,
                // the stemming filters (Union drops any name already present), then "edge-ngram"
                // and last "porter_stem". The index-time analyzers add "edge-ngram" and their
                // "_search" twins leave it out, so a query word is matched against stored
                // prefixes: "invoice" is stored as "i", "in", "inv" and so on plus the whole word,
                // and a search for "inv" finds it.
                analyzerFilters.TokenFilters.AddRange(new string[] { "lowercase", "trim" });
                // The analyzer named "default" applies to any text field that has no explicit
                // analyzer.
                return analyzer
                    .Custom("default", (s) => s.Tokenizer("standard").Filters(new List<string>(analyzerFilters.TokenFilters))
                                               .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" })
                    )
                    .Custom("stemmer_edge_ngrammed", (s) => s.Tokenizer("whitespace").Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters))
                    {
                        "edge-ngram","porter_stem"})
                                               .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                    )
                    .Custom("stemmer_edge_ngrammed_search", (s) => s.Tokenizer("whitespace").Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters))
                    {
                        "porter_stem"})
                                               .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                    )
                    .Custom("edge_ngrammed", (s) => s.Tokenizer("whitespace").Filters(new List<string>(analyzerFilters.TokenFilters)
                    {
                        "edge-ngram"})
                                                .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                    )
                     .Custom("edge_ngrammed_search", (s) => s.Tokenizer("whitespace").Filters(new List<string>(analyzerFilters.TokenFilters))
                                               .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                    )
                     .Custom("edge_ngrammed_recipients", (s) => s.Tokenizer("whitespace").Filters(new List<string>(analyzerFilters.TokenFilters) { "edge-ngram" })
                                               .CharFilters(new List<string>(analyzerFilters.CharFilters) { "sanitize_recipients","recipient_split" })
                    )
                    .Custom("edge_ngrammed_search_recipients", (s) => s.Tokenizer("whitespace").Filters(new List<string>(analyzerFilters.TokenFilters))
                                               .CharFilters(new List<string>(analyzerFilters.CharFilters) { "sanitize_recipients", "recipient_split" })
                    )
                   .Custom("not_analyzed", (s) => s.Tokenizer("keyword").Filters(new List<string>(analyzerFilters.TokenFilters)
                   { "truncate-length" })
                                              .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_newline" })
                    )
                   .Custom("filename_analyzer", (s) => s.Tokenizer("standard").Filters(new List<string>(analyzerFilters.TokenFilters))
                                             .CharFilters(new List<string>(analyzerFilters.CharFilters) { "filename_charfilter", "html_strip" })
                  );
            };

        }

        /// <summary>
        /// Like GetAnalyzers, returns a function, and the filter definitions are built only when
        /// that function is invoked.
        /// </summary>
        protected override Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> GetTokenFilters(CreateIndexRequest indexRequest)
        {
            Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> tokenFilters = null;
            tokenFilters = t => 
            {
                // The incoming descriptor is replaced by the language-specific one, and the custom
                // filters are added on top of it. Analyzers above refer to "edge-ngram" and
                // "truncate-length" by these names.
                t = AddLanguageSpecificTokenFilters(indexRequest.analyzer);
                // MaxGram(30) limits prefixes to 30 characters. PreserveOriginal also keeps the
                // full token, so words longer than 30 characters can still be matched whole.
                t.EdgeNGram("edge-ngram", (engm) => engm.MaxGram(30).PreserveOriginal(true)
                    ).Truncate("truncate-length", (trunc) => trunc.Length(1024));
                // Truncate cuts each token at 1024 characters. In "not_analyzed" that token is the
                // whole field value, so a longer value is indexed only by its first 1024
                // characters.
                return t; 
            };
            return tokenFilters;
        }

        protected override Func<CharFiltersDescriptor, IPromise<ICharFilters>> GetCharFilters(CreateIndexRequest indexRequest)
        {
            Func<CharFiltersDescriptor, IPromise<ICharFilters>> charFilters = null;
            charFilters = c =>
            {
                // As with the token filters, the language-specific descriptor replaces c before
                // the custom char filters are added to it.
                c = AddLanguageSpecificCharFilters(indexRequest.analyzer);
                // "filename_charfilter" turns dots into spaces, so "report.final.pdf" is tokenized
                // as "report", "final" and "pdf".
                c.PatternReplace("filename_charfilter", (x) => x.Pattern(@"\.").Replacement(" "))
                    .PatternReplace("remove_quotes", (x) => x.Pattern("\"|\'").Replacement(""))
                    .PatternReplace("sanitize_recipients", (x) => x.Pattern("[\"'<>;]").Replacement(" "))
                    .PatternReplace("remove_newline", (x) => x.Pattern(@"\r|\n").Replacement(""))
                    .PatternReplace("recipient_split", (x) => x.Pattern(",|;").Replacement(" "));
                // remove_quotes deletes both kinds of quote, so "don't" is indexed as "dont".
                // remove_newline deletes CR and LF without putting a space in their place, so
                // "a\r\nb" becomes "ab". sanitize_recipients and recipient_split both turn ";"
                // into a space, and only recipient_split also handles ",".
                return c; 
            };
            return charFilters;
        }

        protected override Func<TypeMappingDescriptor<MailItem>, ITypeMapping> GetFieldMappings()
        {
            // One PropertiesDescriptor collects the config mappings, the fixed mappings and, when
            // enabled, the attachment mappings, and it is attached to the type mapping only at the
            // end.
            PropertiesDescriptor<MailItem> properties = new PropertiesDescriptor<MailItem>();
            var typeMapping = new TypeMappingDescriptor<MailItem>();
            // Mappings from the configuration are added first, and the explicit mappings below are
            // added to the same descriptor after them.
            GeneratePropertyMappingsFromConfig(_initializeSettings.IndexerMappingConfig.Email.PropertyMappings, properties);
            // ID is a keyword whose values over 1024 characters stay in the source but are not
            // indexed. MD5, SHA1 and SHA256 use "not_analyzed", so each hash is one lowercased
            // token and matches regardless of case. The folder fields have no analyzer of their
            // own, so they use "default", and each adds a "not_analyzed" subfield for whole-value
            // matching: for FolderID it is a keyword, and for the two path fields it is text with
            // the not_analyzed analyzer. Entities is nested, so each entity's fields stay
            // together.
            properties
                .Keyword(t => t.Name(n => n.ID).IgnoreAbove(1024))
                .Text(t => t.Name(n => n.MD5).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.SHA1).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.SHA256).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.FolderID).Fields(f => f.Keyword(p => p.Name("not_analyzed"))))
                .Text(t => t.Name(n => n.m_strFolderPath).Fields(f => f.Text(p => p.Name("not_analyzed").Analyzer("not_analyzed"))))
                .Text(t => t.Name(n => n.FolderPath).Fields(f => f.Text(p => p.Name("not_analyzed").Analyzer("not_analyzed"))))
                .Object<TORTEZA.SysMessagingItems.MailID>(o => o.AutoMap().Name(n => n.m_objMail_ID).Properties(p => p.Object<TORTEZA.SysMessagingItems.FolderID>(fo => fo.Name(n => n.m_objFolderID).Properties(fp => fp.Keyword(k => k.Name(n => n.m_strFolderID))))))
                .Nested<EntityMetadataItem>(o => o.AutoMap().Name(n => n.Entities).Properties(p => p.Keyword(k => k.Name(n => n.Entity))));
            // Attachments are mapped as nested only when the configuration enables it. Nested
            // mapping keeps each attachment's fields together for nested queries and inner hits.
            // Without it, NAttachments falls back to AutoMap.
            if (_initializeSettings.IndexerMappingConfig.Email.IndexAttachmentIfApplicable)
            {
                // FileName is analyzed with filename_analyzer, and OcrText, which names no
                // analyzer, with "default". Each also gets edge_ngrammed, not_analyzed and stemmed
                // subfields, each pairing an index analyzer with a search analyzer where they
                // differ. AttachmentEntry is the object the pipeline writes extracted text into.
                // The attachment ID is a keyword capped like the mail ID.
                properties
                .Nested<AttachmentItem>(ne => ne.Name(n => n.NAttachments)
                    .Properties(p =>
                    {
                        return p.Text(t => t.Name(n => n.FileName).Analyzer("filename_analyzer")
                            .Fields(f => f.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                        .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                                    )
                            ).Text(t => t.Name(n => n.OcrText)
                            .Fields(f => f.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                        .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                                    )
                            )
                            .Object<Nest.Attachment>(o => o.Name(n => n.AttachmentEntry)
                                                     .Properties(ap =>
                                                                        ap.Text(t => t.Name(n => n.Content)
                                                                         .Fields(
                                                                            f =>
                                                                            {
                                                                                // Content has the same three subfields as FileName,
                                                                                // so extracted text can be searched by prefix, as a
                                                                                // whole value or by stem. It has no analyzer of its
                                                                                // own, so it uses "default".
                                                                                return f.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                                                                    .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                                                                    .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"));
                                                                            }
                                                                        )
                                                                    )
                            ))
                            .Keyword(t => t.Name(n => n.ID).IgnoreAbove(1024));
                    })
                );
            }
            // The lambda ignores the descriptor it is given and installs the prepared properties.
            // The returned function likewise ignores its argument m and returns the prepared
            // typeMapping.
            typeMapping.Properties(p => properties);
            // AutoMap fills in the MailItem properties that have no explicit mapping here.
            return (m => typeMapping.AutoMap());
        }

        /// <summary>
        /// Field names are the camelCase JSON names of MailItem. Nested attachment fields are
        /// listed separately so that they can be searched through nested queries.
        /// </summary>
        public override DefaultSearchFields GetDefaultFieldsForSearch()
        {
            // The first four lists are identical. ProximitySearch drops the sender, on-behalf-of,
            // received-by and replyTo fields, and StemSearch uses only ".stemmed" subfields. New
            // arrays are built on each call.
            return new DefaultSearchFields
            {
                GeneralSearch = new FieldList
                {
                    Fields = new string[] { "bCC", "body", "cC", "hTMLBody", "senderEmailAddress", "senderName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName", "subject", "to", "mailFrom", "receivedOnBehalfOfName", "receivedByName", "recipients", "replyTo" },
                    AdditionalNestedFields = new string[] { "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" },
                },
                FuzzySearch = new FieldList
                {
                    Fields = new string[] { "bCC", "body", "cC", "hTMLBody", "senderEmailAddress", "senderName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName", "subject", "to", "mailFrom", "receivedOnBehalfOfName", "receivedByName", "recipients", "replyTo" },
                    AdditionalNestedFields = new string[] { "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" },
                },
                WildcardSearch = new FieldList
                {
                    Fields = new string[] { "bCC", "body", "cC", "hTMLBody", "senderEmailAddress", "senderName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName", "subject", "to", "mailFrom", "receivedOnBehalfOfName", "receivedByName", "recipients", "replyTo" },
                    AdditionalNestedFields = new string[] { "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" },
                },
                RegexSearch = new FieldList
                {
                    Fields = new string[] { "bCC", "body", "cC", "hTMLBody", "senderEmailAddress", "senderName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName", "subject", "to", "mailFrom", "receivedOnBehalfOfName", "receivedByName", "recipients", "replyTo" },
                    AdditionalNestedFields = new string[] { "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" },
                },
                ProximitySearch = new FieldList
                {
                    Fields = new string[] { "bCC", "body", "cC", "hTMLBody", "subject", "to", "mailFrom", "recipients" },
                    AdditionalNestedFields = new string[] { "nAttachments.fileName", "nAttachments.AttachmentEntry.content", "nAttachments.ocrText" },
                },
                StemSearch = new FieldList
                {
                    Fields = new string[] { "body.stemmed", "hTMLBody.stemmed", "subject.stemmed" },
                    AdditionalNestedFields = new string[] { "nAttachments.fileName.stemmed", "nAttachments.AttachmentEntry.content.stemmed", "nAttachments.ocrText.stemmed" }
                }
            };
        }

        protected override List<string> GetDefaultHighlightFields()
        {
            // The list holds the general search fields, the attachment file name and the
            // ".stemmed" subfields of body, HTML body, subject and file name. Attachment content
            // and OCR text are not in it. A new list is returned on each call.
            var highlightFields = new List<string>() { "bCC", "body", "cC", "hTMLBody", "senderEmailAddress", "senderName", "sentOnBehalfOfEmailAddress", "sentOnBehalfOfName", "subject", "to", "mailFrom", "receivedOnBehalfOfName", "receivedByName", "recipients", "replyTo", "nAttachments.fileName", "body.stemmed", "hTMLBody.stemmed", "subject.stemmed", "nAttachments.fileName.stemmed" };
            return highlightFields;
        }

        public override bool Insert(MailItem entity)
        {
            var client = GetElasticClient();
            // Indexing under an ID that is already present replaces that mail's document.
            var response = client.Index<MailItem>(entity, i => i
                                            .Index(_indexName)
                                            .Pipeline("attachmentpipeline")
                                            .Id(entity.ID)
                                            );
            // A null or invalid response is reported only as false, and nothing is logged here.
            return response != null && response.IsValid;
        }

        public override bool Insert(IEnumerable<MailItem> entityList)
        {
            // BulkAll sends buffers of 50 mails, with up to one request per processor in parallel.
            // A failed request is retried up to 5 times, 20 seconds apart.
            int BatchSize = 50;
            var client = GetElasticClient();
            // Each document in a buffer becomes one index operation with the same index, pipeline
            // and ID as the single Insert. The retry predicate returns true for every item, so any
            // failed document is eligible for retry.
            var observableBulk = client.BulkAll<MailItem>(entityList, b => b
                                 .BufferToBulk((descriptor, buffer) =>
                                 {
                                     foreach (var document in buffer)
                                     {
                                         descriptor.Index<MailItem>(d =>
                                         d.Index(_indexName).Document(document).Pipeline("attachmentpipeline")
                                         .Id(document.ID)
                                         );
                                     }
                                 })
                                 .MaxDegreeOfParallelism(Environment.ProcessorCount)
                                 .BackOffRetries(5)
                                 .BackOffTime("20s")
                                 .Size(BatchSize)
                                 .RetryDocumentPredicate((bulkResponseItem, mailItem) => true)
                                 .DroppedDocumentCallback((bulkResponseItem, doc) =>
                                 {
                                     // Each dropped document is written to both the logger and the
                                     // console, using the string forms of the bulk item and the
                                     // document.
                                     _logger.Error(String.Format("Unable to index: {0} {1}", bulkResponseItem, doc));
                                     Console.WriteLine(String.Format("Unable to index: {0} {1}", bulkResponseItem, doc));
                                 })
                             );
            // BulkAll is asynchronous, so the call blocks here until the observer signals either
            // completion or an error.
            var waitHandle = new ManualResetEvent(false);
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            // The per-response handler is empty, so individual bulk responses are not checked.
            // Only the error and completion handlers matter, and each one sets the wait handle.
            var observer = new BulkAllObserver(
                response =>
                {
                },
                exception =>
                {
                    _logger.Error("IndexBulkObservable::OnError", exception);
                    // The exception is captured so it can be rethrown on this thread with its
                    // original stack trace.
                    exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                    waitHandle.Set();
                },
                () =>
                {
                    waitHandle.Set();
                });

            observableBulk.Subscribe(observer);
            // WaitOne has no timeout, so this thread blocks for as long as the bulk run takes.
            waitHandle.WaitOne();

            // The observer writes exceptionDispatchInfo before it sets the handle, so this check
            // runs only after the wait has ended.
            if (exceptionDispatchInfo != null)
                exceptionDispatchInfo.Throw();
            // Returns true when the bulk run completes, including when some documents were dropped
            // and only logged.
            return true;
        }

        public override async Task<bool> InsertAsync(MailItem entity)
        {
            var client = GetElasticClient();
            // Works like the synchronous Insert, but awaits the request.
            IndexResponse response = await client.IndexAsync<MailItem>(entity, i => i
                                            .Index(_indexName)
                                            .Pipeline("attachmentpipeline")
                                            .Id(entity.ID)
                                            );
            return response != null && response.IsValid;
        }

        public override async Task<bool> InsertAsync(IEnumerable<MailItem> entityList)
        {
            // All mails go into a single bulk request with no batching or retry. The result is
            // false if any item failed or the request itself failed.
            var descriptor = new BulkDescriptor();
            // Index<object> adds each mail as an untyped document, and its ID still comes from
            // document.ID. All operations build up in memory before the one request is sent, so
            // its size grows with the number of mails.
            foreach (var document in entityList)
            {
                descriptor.Index<object>(op => op
                    .Index(_indexName)
                    .Document(document).Pipeline("attachmentpipeline")
                    .Id(document.ID));
            }
            var client = GetElasticClient();

            BulkResponse response = await client.BulkAsync(descriptor);
            // Results for individual mails are neither logged nor returned, and only the overall
            // flag comes back.
            return response != null && response.IsValid;
        }
        public AttachmentItem GetAttachment(string AttachmentID)
        {
            // The existence check is a separate request made before every search.
            var client = GetElasticClient();
            // A missing index throws instead of returning null.
            if (!client.Indices.Exists(_indexName).Exists)
                throw new IndexerException("Index Not Exists", new PrinoVex.Forensic.Common.Error(ErrorCode.Indexer_Inde_Name_Not_Valid));
            ISearchResponse<AttachmentItem> response;
            // The rule asks for a terms match on the attachment ID inside the nested attachments,
            // and QueryBuilder turns it into the query. A null AttachmentID throws
            // NullReferenceException at ToString.
            RuleGroup ruleGroup = new RuleGroup()
            {
                Rules = new List<Rule>()
                {
                    new Rule()
                    {
                        Field = "nAttachments.ID",
                        Value = AttachmentID.ToString(),
                        SearchType = SearchType.Terms,
                        IsNestedField = true
                    }
                }
            };
            // No Size is set, so at most Elasticsearch's default of 10 mails come back. The hits
            // are typed as AttachmentItem, but only their inner hits are read below.
            response = client.Search<AttachmentItem>(new SearchRequest<AttachmentItem>(Indices.Index(_indexName))
            {
                Query = new QueryBuilder().SetFilter(ruleGroup).Build()
            });
            AttachmentItem att = null;
            // Takes the first inner-hit document of each hit, reading the inner hits under the key
            // AttachmentID. The loop stops at the first one whose ID matches, otherwise the last
            // hit's document is returned. With no hits the result is null.
            foreach (var hit in response.Hits)
            {
                // The indexer throws KeyNotFoundException when a hit has no inner hits under that
                // key.
                var innerHit = hit.InnerHits[AttachmentID];
                IEnumerable<AttachmentItem> t = innerHit.Documents<AttachmentItem>();
                // ElementAt(0) throws ArgumentOutOfRangeException when the inner hit holds no
                // documents. Later inner documents of the same hit are never looked at.
                att = t.ElementAt(0);

                // AttachmentID.ToString() is the string itself, so this is a plain ordinal string
                // comparison.
                if (att.ID == AttachmentID.ToString())
                {

                    break;
                }
            }
            return att;
        }
        /// <summary>
        /// Runs the same search as GetAttachment, but asynchronously.
        /// </summary>
        public async Task<AttachmentItem> GetAttachmentItemAsync(string AttachmentID)
        {
            var client = GetElasticClient();
            // The existence check is still synchronous, so it blocks the calling thread before the
            // search is awaited.
            if (!client.Indices.Exists(_indexName).Exists)
                throw new IndexerException("Index Not Exists", new PrinoVex.Forensic.Common.Error(ErrorCode.Indexer_Inde_Name_Not_Valid));
            ISearchResponse<AttachmentItem> response;
            RuleGroup ruleGroup = new RuleGroup()
            {
                Rules = new List<Rule>()
                {
                    new Rule()
                    {
                        Field = "nAttachments.ID",
                        Value = AttachmentID.ToString(),
                        SearchType = SearchType.Terms,
                        IsNestedField = true
                    }
                }
            };
            response = await client.SearchAsync<AttachmentItem>(new SearchRequest<AttachmentItem>(Indices.Index(_indexName))
            {
                Query = new QueryBuilder().SetFilter(ruleGroup).Build()
            });
            AttachmentItem att = null;
            // Unlike GetAttachment, this loop does not compare IDs, so the result is the first
            // inner-hit document of the last hit, or null when there are no hits.
            foreach (var hit in response.Hits)
            {
                // Throws the same way as GetAttachment: KeyNotFoundException for a missing
                // inner-hit key and ArgumentOutOfRangeException for an empty inner hit.
                var innerHit = hit.InnerHits[AttachmentID];
                IEnumerable<AttachmentItem> t = innerHit.Documents<AttachmentItem>();
                att = t.ElementAt(0);
            }
            return att;
        }
    }
}
