/*
 * Sets up an Elasticsearch index for SMS items through NEST: the fields each search mode queries,
 * the highlight fields, and the custom analyzers, token filters, char filters and mappings.
 * GetFieldMappings refers to analyzers by the names defined in GetAnalyzers, and those analyzers
 * refer to filters by the names defined in GetTokenFilters and GetCharFilters, so a name changed
 * in one place must change in all of them. The message body gets prefix, stemmed and exact
 * subfields. The number and sender fields get prefix and exact subfields with recipient
 * punctuation stripped. Hash fields are matched as whole values.
 */
using Nest;
using CreateIndexRequest = PrinoVex.Forensic.Common.IndexerParams.CreateIndexRequest;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public class SmsRepository : DocumentRepository<SmsItem>, ISmsRepository
    {
        /// <summary>
        /// All arguments pass straight to the base repository; this class adds no state of its own.
        /// </summary>
        public SmsRepository(InitializeSettings InitializeSettings, long CaseID, string indexName) : base(InitializeSettings, CaseID, indexName) { }

        /// <summary>
        /// Five modes query the same four top-level fields. Stem search queries only the stemmed
        /// body subfield, because only that subfield is built with stemming analyzers. These
        /// strings must match the field names the mapping produces for the SmsItem properties.
        /// </summary>
        public override DefaultSearchFields GetDefaultFieldsForSearch()
        {
            return new DefaultSearchFields
            {
                GeneralSearch = new FieldList { Fields = new string[] { "messagebody", "replyNos", "targetNos", "senderID" }, AdditionalNestedFields = new string[] { } },
                FuzzySearch = new FieldList { Fields = new string[] { "messagebody", "replyNos", "targetNos", "senderID" }, AdditionalNestedFields = new string[] { } },
                ProximitySearch = new FieldList { Fields = new string[] { "messagebody", "replyNos", "targetNos", "senderID" }, AdditionalNestedFields = new string[] { } },
                RegexSearch = new FieldList { Fields = new string[] { "messagebody", "replyNos", "targetNos", "senderID" }, AdditionalNestedFields = new string[] { } },
                WildcardSearch = new FieldList { Fields = new string[] { "messagebody", "replyNos", "targetNos", "senderID" }, AdditionalNestedFields = new string[] { } },
                StemSearch = new FieldList { Fields = new string[] { "messagebody.stemmed" }, AdditionalNestedFields = new string[] { } }
            };
        }
        /// <summary>
        /// Includes the stemmed subfield so stem search hits can be highlighted.
        /// </summary>
        protected override List<string> GetDefaultHighlightFields()
        {
            return new List<string>()
            {
                "messagebody",
                "replyNos",
                "targetNos",
                "senderID",
                "messagebody.stemmed"
            };
        }
        protected override Func<AnalyzersDescriptor, IPromise<IAnalyzers>> GetAnalyzers(CreateIndexRequest CreateIndexRequest)
        {
            return analyzer =>
            {
                // The language chosen by the request decides which token and char filters start
                // every chain below.
                AnalyzerFilter analyzerFilters = GetLanguageSpecificAnalyzerFilters(CreateIndexRequest.analyzer);
                // This mutates the list returned by GetLanguageSpecificAnalyzerFilters, so
                // lowercase and trim run after any language filters and apply to every analyzer
                // below. The lists are copied per analyzer so the additions made there stay local.
                analyzerFilters.TokenFilters.AddRange(new string[] { "lowercase", "trim" });
                // Each index analyzer that adds "edge-ngram" is paired with a search analyzer of
                // the same chain minus that filter, so a query term is matched whole against the
                // indexed prefixes instead of being split into prefixes itself; dropping the
                // pairing would make short query fragments match far too broadly.
                return (analyzer
                .Custom("default", s => s
                    .Tokenizer("standard")
                    .Filters(new List<string>(analyzerFilters.TokenFilters))
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" })
                ).Custom("stemmer_edge_ngrammed", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters)) { "edge-ngram", "porter_stem" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                ).Custom("stemmer_edge_ngrammed_search", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters)) { "porter_stem" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                ).Custom("not_analyzed", s => s
                    .Tokenizer("keyword")
                    .Filters(new List<string>(analyzerFilters.TokenFilters) { "truncate-length" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_newline" })
                ).Custom("edge_ngrammed", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters) { "edge-ngram" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                ).Custom("edge_ngrammed_search", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters))
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                ).Custom("edge_ngrammed_recipients", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters) { "edge-ngram" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "sanitize_recipients" })
                ).Custom("edge_ngrammed_search_recipients", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters))
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "sanitize_recipients" })
                ));
            };
        }

        /// <summary>
        /// Lowercase and trim come from GetAnalyzers. The two filters defined here are named so the
        /// analyzers there can reference them.
        /// </summary>
        protected override Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> GetTokenFilters(CreateIndexRequest indexRequest)
        {
            return tokenFilters =>
            {
                // The edge-ngram filter emits every prefix of a token up to 30 characters;
                // PreserveOriginal keeps the whole token too, so a token longer than 30 characters
                // still matches in full. For example "hello" indexes as h, he, hel, hell, hello.
                tokenFilters = AddLanguageSpecificTokenFilters(indexRequest.analyzer)
                .EdgeNGram("edge-ngram", engm => engm.MaxGram(30).PreserveOriginal(true))
                .Truncate("truncate-length", trunc => trunc.Length(1024));

                return tokenFilters;
            };
        }

        protected override Func<CharFiltersDescriptor, IPromise<ICharFilters>> GetCharFilters(CreateIndexRequest indexRequest)
        {
            // Every filter here strips characters from the raw text before the tokenizer runs.
            return charFilters =>
            {
                // Pattern filters run before tokenizing. The names here must match those
                // referenced in GetAnalyzers, or index creation fails on an unknown char filter.
                charFilters =
                AddLanguageSpecificCharFilters(indexRequest.analyzer)
                    .PatternReplace("remove_quotes", x => x.Pattern("\"|'").Replacement(""))
                    .PatternReplace("sanitize_recipients", x => x.Pattern("[\"'<>;]").Replacement(""))
                    .PatternReplace("remove_newline", x => x.Pattern("\\r|\\n").Replacement(""))
                ;

                return charFilters;
            };
        }

        /// <summary>
        /// Each analyzed subfield stores term vectors with positions and offsets, which the
        /// highlighter can use to place hits without re-analyzing the text.
        /// </summary>
        protected override Func<TypeMappingDescriptor<SmsItem>, ITypeMapping> GetFieldMappings()
        {
            // AutoMap runs first and the explicit properties then override its defaults for the
            // named fields.
            return m => m.AutoMap()
            .Properties(p => p
                .Text(t => t.Name(n => n.Messagebody).Fields(f => f
                    .Text(W => W.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))
                ))

                .Text(t => t.Name(n => n.ReplyNos).Fields(f => f
                    .Text(W => W.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))
                ))
                .Text(t => t.Name(n => n.SenderID).Fields(f => f
                    .Text(W => W.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))
                ))
                .Text(t => t.Name(n => n.TargetNos).Fields(f => f
                    .Text(W => W.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))
                ))
                .Text(t => t.Name(n => n.MessengerMD5).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.SHA1).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.SHA256).Analyzer("not_analyzed"))
                .Text(t => t.Name(n => n.FolderID).Fields(f => f
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                ))
                .Text(t => t.Name(n => n.FolderPath).Fields(f => f
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                ))
                .Nested<EntityMetadataItem>(o => o.AutoMap() //Entities
                    .Name(n => n.Entities)
                    .Properties(p => p
                        .Keyword(k => k.Name(n => n.Entity))
                )))
            ;
        }
    }
}
