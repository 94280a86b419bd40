/*
 * Sets up an Elasticsearch index for calendar items. CreateIndex first registers an ingest
 * pipeline that extracts text from attachment data. If the cluster rejects the pipeline it throws
 * an IndexerException; otherwise it hands off to the base repository's CreateIndex. The two
 * overrides supply the field mappings and the custom analyzers. The mappings refer to analyzers by
 * name, so an analyzer renamed in GetIndexSettings must also be renamed in GetTypeMapping.
 */
using Nest;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.Exceptions;
using PrinoVex.Forensic.IndexerItems;
using System.Collections.Generic;
using System.Threading.Tasks;
using CreateIndexRequest = PrinoVex.Forensic.Common.IndexerParams.CreateIndexRequest;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public partial class CalendarRepository : DocumentRepository<CalendarItem>, ICalendarRepository
    {
        public async Task<bool> CreateIndex(CreateIndexRequest CreateIndexRequest)
        {
            var elasticClient = GetElasticClient();

            // The pipeline is put under a fixed name on every call, so each call overwrites the
            // same pipeline. IndexedCharacters(-1) lifts the attachment processor's character
            // limit so that whole documents are extracted. ResourceName passes the attachment's
            // name along with the data.
            var pipelineResponse = await elasticClient.Ingest.PutPipelineAsync("attachmentpipeline",
                e => e.Processors(pd => pd.Attachment<CalendarItem>(t => t
                        .Field(f => f.Attachment.AttachmentEntry.Data)
                        .TargetField(f => f.Attachment.AttachmentEntry)
                        .IndexedCharacters(-1)
                        .ResourceName(f => f.Attachment.AttachmentEntry.Name))));
            // Throwing here means the base index creation is skipped whenever the pipeline could
            // not be stored.
            if (!pipelineResponse.IsValid)
                throw new IndexerException("Failed to create attachment pipeline", new Error(ErrorCode.ElasticSearch_Pipeline_Create_Failed));

            return await base.CreateIndex(CreateIndexRequest);
        }
        /// <summary>
        /// Two types are mapped. AttachmentItem's extracted content gets three subfields, each with
        /// a different analyzer, so one text can be searched exactly, stemmed or by prefix.
        /// CalendarItem's hash fields use the not_analyzed analyzer, which keeps each hash as a
        /// single token.
        /// </summary>
        protected override ITypeMapping GetTypeMapping(CreateIndexRequest CreateIndexRequest)
        {
            // Every analyzer named below, including the _search variants used at query time, must
            // be defined in GetIndexSettings for the mapping to be accepted.
            return new MappingsDescriptor()
            .Map<AttachmentItem>(m => m.AutoMap()
                .Properties(p => p.Object<Nest.Attachment>(o => o.Name(n => n.AttachmentEntry)
                        .Properties(pp => pp.Text(t => t.Name(n => n.Content)
                        .Fields(f => f.Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                        .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                        .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                    )))).Keyword(t => t.Name(n => n.ID).IgnoreAbove(1024))))
            .Map<CalendarItem>(m => m.AutoMap()
            .Properties(s => s
               .Text(t => t.Name(n => n.MD5).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.SHA1).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.SHA256).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.FolderID).Fields(f => f.Keyword(k => k.Name("not_analyzed"))))
                .Object<TORTEZA.SysMessagingItems.AppointmentID>(o => o.Name(n => n.Appointment_ID).Properties(p => p.Object<TORTEZA.SysMessagingItems.FolderID>(fo => fo.Name(n => n.m_objFolderID).Properties(fp => fp.Keyword(k => k.Name(n => n.m_strFolderID))))))
                .Nested<EntityMetadataItem>(o => o.AutoMap().Name(n => n.Entities).Properties(p => p.Keyword(k => k.Name(n => n.Entity))))
            ));
        }
        /// <summary>
        /// Only analyzers are configured here. The language chosen in the request decides the base
        /// token and char filters that nearly every analyzer shares.
        /// </summary>
        protected override IndexSettingsDescriptor GetIndexSettings(CreateIndexRequest CreateIndexRequest)
        {
            return new IndexSettingsDescriptor()
                .Analysis(analysis => analysis.Analyzers(analyzer =>
                {
                    // AddRange changes the list held by the returned object itself, so lowercase
                    // and trim run after the language filters. For example, language filters [X]
                    // become [X, lowercase, trim].
                    var analyzerFilters = GetLanguageSpecificAnalyzerFilters(CreateIndexRequest.analyzer);
                    analyzerFilters.TokenFilters.AddRange(new string[] { "lowercase", "trim" });
                    // Each analyzer gets its own copy of the filter lists. Because of this,
                    // additions such as html_strip or recipients_filter stay with one analyzer;
                    // the recipients analyzer gets [X, lowercase, trim, recipients_filter] while
                    // default keeps [X, lowercase, trim].
                    return analyzer.Custom("default", s => s.Tokenizer("standard").Filters(new List<string>(analyzerFilters.TokenFilters)).CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))
                    .Custom("stemmer_edge_ngrammed", s => s.Tokenizer("standard").Filters(new List<string>(analyzerFilters.TokenFilters)).CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))
                    .Custom("stemmer_edge_ngrammed_search", s => s.Tokenizer("standard").Filters(new List<string>(analyzerFilters.TokenFilters)).CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))
                    .Custom("edge_ngrammed", s => s.Tokenizer("edge_ngram_tokenizer").Filters(new List<string>(analyzerFilters.TokenFilters)).CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))
                    .Custom("edge_ngrammed_search", s => s.Tokenizer("lowercase").Filters(new List<string>(analyzerFilters.TokenFilters)).CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))
                    .Custom("edge_ngrammed_recipients", s => s.Tokenizer("edge_ngram_tokenizer").Filters(new List<string>(analyzerFilters.TokenFilters) { "recipients_filter" }).CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))
                    .Custom("edge_ngrammed_search_recipients", s => s.Tokenizer("recipients_tokenizer").Filters(new List<string>(analyzerFilters.TokenFilters) { "recipient_filter" }).CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))
                    .Custom("not_analyzed", s => s.Tokenizer("keyword").Filters(new List<string>() { "uppercase", "lowercase", "trim" }).CharFilters("html_strip"))
                    .Custom("filename_analyzer", s => s.Tokenizer("whitespace").Filters(new List<string>() { "lowercase" }).CharFilters("html_strip"));
                }));
        }
    }
}
