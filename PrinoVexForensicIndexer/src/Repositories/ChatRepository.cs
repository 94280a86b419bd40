/*
 * Configures the Elasticsearch index for chat items through NEST. It sets which fields each search
 * mode and the highlighter target, defines custom analyzers, token filters and char filters, and
 * maps the document fields. The pieces are tied together only by name: the mappings name analyzers
 * built in GetAnalyzers, and those analyzers name the token filters from GetTokenFilters and the
 * char filters from GetCharFilters. Each is combined with language-specific parts chosen from the
 * request's analyzer setting. Renaming any of these strings means changing both its definition and
 * every reference to it.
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
    /// <summary>
    /// Repository for ChatItem documents. The constructor passes its arguments unchanged to
    /// DocumentRepository, and everything chat-specific is in the overrides below.
    /// </summary>
    public class ChatRepository : DocumentRepository<ChatItem>, IChatRepository
    {

        /// <summary>
        /// NoInlining stops the JIT from inlining this constructor into its callers. It does not
        /// change how the index is set up.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChatRepository(InitializeSettings InitializeSettings, long CaseID, string indexName) : base(InitializeSettings, CaseID, indexName)
        {
        }

        /// <summary>
        /// Five of the six modes search the same three top-level fields. Every mode passes an empty
        /// array rather than null for AdditionalNestedFields.
        /// </summary>
        public override DefaultSearchFields GetDefaultFieldsForSearch()
        {
            // StemSearch only targets "message.stemmed". Sender and participants have no stemmed
            // subfield.
            return new DefaultSearchFields
            {
                GeneralSearch = new FieldList
                {
                    Fields = new string[] { "sender", "participants", "message" },
                    AdditionalNestedFields = new string[0]
                },
                FuzzySearch = new FieldList
                {
                    Fields = new string[] { "sender", "participants", "message" },
                    AdditionalNestedFields = new string[0]
                },
                ProximitySearch = new FieldList
                {
                    Fields = new string[] { "sender", "participants", "message" },
                    AdditionalNestedFields = new string[0]
                },
                RegexSearch = new FieldList
                {
                    Fields = new string[] { "sender", "participants", "message" },
                    AdditionalNestedFields = new string[0]
                },
                WildcardSearch = new FieldList
                {
                    Fields = new string[] { "sender", "participants", "message" },
                    AdditionalNestedFields = new string[0]
                },
                StemSearch = new FieldList
                {
                    Fields = new string[] { "message.stemmed" },
                    AdditionalNestedFields = new string[0]
                }
            };

        }

        protected override List<string> GetDefaultHighlightFields()
        {
            // message.stemmed is listed with the plain fields because StemSearch queries only that
            // subfield, and its hits can then be highlighted too. Of these four names, only
            // message.stemmed is mapped with term vectors; the other three are the top-level
            // fields.
            return new List<string>()
            {
                "sender",
                "participants",
                "message",
                "message.stemmed"
            };
        }

        protected override Func<AnalyzersDescriptor, IPromise<IAnalyzers>> GetAnalyzers(CreateIndexRequest CreateIndexRequest)
        {
            // Elasticsearch uses an analyzer named "default" for any text field mapped without its
            // own analyzer, so AutoMapped fields and the main FolderID and FolderPath fields get
            // standard tokenizing with HTML stripped. "not_analyzed" keeps the whole value as one
            // keyword token, removes line breaks and cuts it to 1024 characters. Lowercase still
            // applies to it, so exact matches on it ignore case. The recipient analyzers use
            // sanitize_recipients in place of html_strip and remove_quotes.
            return (analyzer) => {
                // Every analyzer wraps TokenFilters and CharFilters in a new List before its
                // collection initializer appends extra names, so a name such as "edge-ngram" or
                // "html_strip" added for one analyzer does not reach the shared lists or the next
                // analyzer. Union places the stemming filters after the common ones and drops
                // names already present. The stemmed order is therefore the language filters,
                // lowercase, trim, the stemming filters, then edge-ngram and porter_stem, so
                // porter_stem runs on every prefix and not only on the whole word.
                var analyzerFilters = GetLanguageSpecificAnalyzerFilters(CreateIndexRequest.analyzer);
                // These filters are appended after the language-specific ones, so "lowercase" and
                // "trim" run last. Every analyzer below copies this list, so a change here reaches
                // all of them.
                analyzerFilters.TokenFilters.AddRange(new List<string>()
                {
                    "lowercase",
                    "trim"
                });
                // Indexing and search analyzers come in pairs. The indexing side adds "edge-ngram"
                // and the search side leaves it out, so a typed prefix is matched as one token
                // against the stored prefixes. If n-grams were added on the search side too, short
                // prefixes of the query would match almost everything.
                return analyzer.Custom("default", s => s
                   .Tokenizer("standard")
                   .Filters(new List<string>(analyzerFilters.TokenFilters))
                   .CharFilters(new List<string>(analyzerFilters.CharFilters) {
                "html_strip"
               })).Custom("stemmer_edge_ngrammed", s => s
                   .Tokenizer("whitespace")
                   .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters))
                   {
                "edge-ngram",
                "porter_stem"
                   }).CharFilters(new List<string>(analyzerFilters.CharFilters)
               {
                       "html_strip", "remove_quotes"
               })
               ).Custom("stemmer_edge_ngrammed_search", s => s
                   .Tokenizer("whitespace")
                   .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters))
                   {
                "porter_stem"
                   })
               .CharFilters(new List<string>(analyzerFilters.CharFilters)
               {
                       "html_strip", "remove_quotes"
               })
               ).Custom("not_analyzed", s => s
                   .Tokenizer("keyword")
                   .Filters(new List<string>(analyzerFilters.TokenFilters)
                   {
                "truncate-length"
                   })
                .CharFilters(new List<string>(analyzerFilters.CharFilters)
               {
                       "html_strip", "remove_newline"
               })
               ).Custom("edge_ngrammed", s => s
                   .Tokenizer("whitespace")
                   .Filters(new List<string>(analyzerFilters.TokenFilters)
                   {
                "edge-ngram",
                   })
               .CharFilters(new List<string>(analyzerFilters.CharFilters)
               {
                       "html_strip", "remove_quotes"
               })
               ).Custom("edge_ngrammed_search", s => s
                   .Tokenizer("whitespace")
                   .Filters(new List<string>(analyzerFilters.TokenFilters))
               .CharFilters(new List<string>(analyzerFilters.CharFilters)
               {
                       "html_strip", "remove_quotes"
               })
               ).Custom("edge_ngrammed_recipients", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters)
                    {
                "edge-ngram"
                    })
                .CharFilters(new List<string>(analyzerFilters.CharFilters)
                {
                       "sanitize_recipients"
                })
               ).Custom("edge_ngrammed_search_recipients", s => s
                   .Tokenizer("whitespace")
                   .Filters(new List<string>(analyzerFilters.TokenFilters))
               .CharFilters(new List<string>(analyzerFilters.CharFilters)
               {
                       "sanitize_recipients"
               })
               );
            };
        }


        /// <summary>
        /// Defines the two token filters that GetAnalyzers references by name, after the
        /// language-specific filters for the request's analyzer. With no MinGram set, edge-ngram
        /// starts at one character. For example, "hello" is stored as h, he, hel, hell and hello,
        /// and a search for "hel" stays one token that matches the third of these.
        /// </summary>
        protected override Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> GetTokenFilters(CreateIndexRequest indexRequest)
        {
            return tokenFilters => {
                // Each edge n-gram is capped at 30 characters and PreserveOriginal keeps the whole
                // token as well. A 40-character word therefore still matches exactly, even though
                // its prefixes stop at 30 characters.
                tokenFilters = AddLanguageSpecificTokenFilters(indexRequest.analyzer).EdgeNGram("edge-ngram", engm => engm.MaxGram(30).PreserveOriginal())
                    .Truncate("truncate-length", trunc => trunc.Length(1024));
                return tokenFilters;
            };
        }

        /// <summary>
        /// Defines the three pattern-replace char filters on top of the language-specific ones.
        /// remove_quotes deletes every double and single quote, so don't and dont index alike.
        /// sanitize_recipients also drops angle brackets and semicolons, so "Sam" &lt;sam&gt;;
        /// becomes Sam sam. remove_newline deletes CR and LF, so a value split over two lines, a
        /// and b, becomes ab in the single not_analyzed token.
        /// </summary>
        protected override Func<CharFiltersDescriptor, IPromise<ICharFilters>> GetCharFilters(CreateIndexRequest indexRequest)
        {
            return charFilters =>
            {
                // These names must match the char filters referenced in GetAnalyzers. An analyzer
                // that references a filter missing from this chain makes index creation fail.
                charFilters = AddLanguageSpecificCharFilters(indexRequest.analyzer).PatternReplace(
            "remove_quotes", x => x
                .Pattern("\"|'")
                .Replacement("")
                   )
                .PatternReplace(
                    "sanitize_recipients", x => x
                    .Pattern("[\"'<>;]")
                    .Replacement("")
                )
                .PatternReplace(
                    "remove_newline", x => x
                    .Pattern("\\r|\\n")
                    .Replacement("")
                );
                return charFilters;
            };
        }

        /// <summary>
        /// AutoMap runs first and the explicit Properties override it for the fields listed here.
        /// Sender and Participants use the recipient analyzers, while Message gets the stemmed
        /// subfield that StemSearch and the highlighter reference as "message.stemmed".
        /// </summary>
        protected override Func<TypeMappingDescriptor<ChatItem>, ITypeMapping> GetFieldMappings()
        {
            // The three hash fields use not_analyzed directly, so each hash is one lowercased
            // token, and a lookup must give the full value but may use any case. FolderID and
            // FolderPath keep the default analyzer on the main field for word search and add a
            // not_analyzed subfield for whole-value matching. Entities is nested, so each entity
            // object is indexed as its own hidden document. Entity is a keyword, so it matches
            // only exactly and keeps its case.
            return m => m
                .AutoMap()
                .Properties(p => p
                    .Text(t => t.Name(n => n.Participants)
                        .Fields(f => f
                            .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").TermVector(TermVectorOption.WithPositionsOffsets))
                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))
                        ))
                    .Text(t => t.Name(n => n.Sender)
                        .Fields(f => f
                            .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").TermVector(TermVectorOption.WithPositionsOffsets))
                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))
                        ))
                    .Text(t => t.Name(n => n.Message)
                        .Fields(f => f
                            .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                            .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))))
                    .Text(t => t.Name(n => n.MessengerMD5).Analyzer("not_analyzed"))
                    .Text(t => t.Name(n => n.SHA1).Analyzer("not_analyzed"))
                    .Text(t => t.Name(n => n.SHA256).Analyzer("not_analyzed"))
                    .Text(t => t.Name(n => n.FolderID)
                         .Fields(f => f
                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))))
                    .Text(t => t.Name(n => n.FolderPath)
                        .Fields(f => f
                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))))
                    .Nested<EntityMetadataItem>(o => o.AutoMap()
                            .Name(n => n.Entities)
                             .Properties(props => props.Keyword(k => k.Name(n => n.Entity))
                             )
                    )
                );
        }
    }
}
