/*
 * Sets up how call records are indexed and searched in Elasticsearch through NEST. It chooses the
 * fields that default searches and highlighting target, and builds the analyzers, token filters,
 * char filters and field mappings for a new index. The methods depend on shared names. The
 * analyzers use filter names that the token and char filter methods register, and the mappings use
 * analyzer names the analyzer method defines. Renaming one side means renaming the other.
 */
namespace PrinoVex.Forensic.Indexer.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.IndexerParams;
    using IndexerItems;
    using Nest;
    using CreateIndexRequest = Common.IndexerParams.CreateIndexRequest;

    public class CallRepository : DocumentRepository<CallItem>, ICallRepository
    {
        /// <summary>
        /// Keeps no state of its own; the settings, case ID and index name go straight to the base
        /// repository.
        /// </summary>
        public CallRepository(InitializeSettings InitializeSettings, long CaseID, string indexName) 
            : base(InitializeSettings, CaseID, indexName)
        {
        }

        public override DefaultSearchFields GetDefaultFieldsForSearch()
        {
            // Every search kind except stem search targets only recieverNames and callInitiator.
            // StemSearch gets empty lists, so call items have no default stem fields. The strings
            // must match the indexed field names exactly as spelled.
            return new DefaultSearchFields()
            {
                GeneralSearch = new FieldList()
                {
                    Fields = new string[]
                    {
                        "recieverNames",
                        "callInitiator",
                    },
                    AdditionalNestedFields = new string[]{}
                },

                FuzzySearch = new FieldList()
                {
                    Fields = new string[]
                    {
                        "recieverNames",
                        "callInitiator",
                    },
                    AdditionalNestedFields = new string[]{}
                },

                WildcardSearch = new FieldList()
                {
                    Fields = new string[]
                    {
                         "recieverNames",
                        "callInitiator"                    
                    },
                    AdditionalNestedFields = new string[]{}
                },

                RegexSearch = new FieldList()
                {
                    Fields = new string[]
                    {
                         "recieverNames",
                        "callInitiator"                        
                    },
                    AdditionalNestedFields = new string[]{}
                },

                ProximitySearch = new FieldList()
                {
                    Fields = new string[]
                    {
                         "recieverNames",
                        "callInitiator"                     
                    },
                    AdditionalNestedFields = new string[]{}
                },

                StemSearch = new FieldList()
                {
                    Fields = new string[]{},
                    AdditionalNestedFields = new string[]{}
                }
            };
        }


        protected override List<string> GetDefaultHighlightFields()
        {
            // Highlighting uses the same two fields, whose mappings store term vectors with
            // positions and offsets.
            var lst = new List<string>()
            {
                "recieverNames",
                "callInitiator"

            };

            return lst;
        }


        protected override Func<AnalyzersDescriptor, IPromise<IAnalyzers>> GetAnalyzers(
            CreateIndexRequest CreateIndexRequest)
        {
            return analyzer =>
            {
                var analyzerFilters = GetLanguageSpecificAnalyzerFilters(CreateIndexRequest.analyzer);
                // Lowercase and trim are appended to the TokenFilters list itself, so every
                // analyzer below that copies it includes them. Each analyzer copies the lists into
                // a new List, which keeps extras such as "edge-ngram" out of the other analyzers.
                analyzerFilters.TokenFilters.AddRange(new string[] { "lowercase", "trim" });

                // Index and search analyzers come in pairs. The index side adds edge-ngram and the
                // search side leaves it out, so query words stay whole and can match a stored
                // prefix. For example, "Smith" is indexed as "s", "sm", "smi", "smit", "smith", so
                // the query "smi" matches. The recipient pair uses sanitize_recipients instead of
                // html_strip. not_analyzed keeps the whole value as a single token.
                return analyzer.Custom("default", s => s
                        .Tokenizer(CreateIndexRequest.tokenizer.ToString())
                        .Filters(new List<string>(analyzerFilters.TokenFilters))
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }
                    )
                )
                .Custom("stemmer_edge_ngrammed", s =>
                    s.Tokenizer("whitespace")
                        .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters)) { "edge-ngram", "porter_stem" })
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                )
                .Custom("stemmer_edge_ngrammed_search", s =>
                    s.Tokenizer("whitespace")
                        .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters)) { "porter_stem" })
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                )
                .Custom("not_analyzed", s =>
                    s.Tokenizer("keyword")
                        .Filters(new List<string>(analyzerFilters.TokenFilters) { "truncate-length" })
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_newline" })
                )
                .Custom("edge_ngrammed", s =>
                    s.Tokenizer("whitespace")
                        .Filters(new List<string>(analyzerFilters.TokenFilters) { "edge-ngram" })
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                )
                .Custom("edge_ngrammed_search", s =>
                    s.Tokenizer("whitespace")
                        .Filters(new List<string>(analyzerFilters.TokenFilters))
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" })
                ).Custom("edge_ngrammed_recipients", s =>
                    s.Tokenizer("whitespace")
                        .Filters(new List<string>(analyzerFilters.TokenFilters) { "edge-ngram" })
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "sanitize_recipients" })
                )
                .Custom("edge_ngrammed_search_recipients", s =>
                    s.Tokenizer("whitespace")
                        .Filters(new List<string>(analyzerFilters.TokenFilters))
                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "sanitize_recipients" })
                );
            };

        }

        protected override Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> GetTokenFilters(
            CreateIndexRequest indexRequest)
        {
            // Edge n-grams reach 30 characters, and PreserveOriginal also keeps the full token, so
            // longer words stay searchable whole. truncate-length cuts tokens to 1024 characters,
            // which bounds the single token that not_analyzed emits.
            return tokenFilters => { return tokenFilters = AddLanguageSpecificTokenFilters(indexRequest.analyzer)
                .EdgeNGram("edge-ngram", engm => engm.MaxGram(30).PreserveOriginal())
                .Truncate("truncate-length", trunc => trunc.Length(1024));

            };
        }

        protected override Func<CharFiltersDescriptor, IPromise<ICharFilters>> GetCharFilters(
            CreateIndexRequest indexRequest)
        {
            // remove_quotes deletes double and single quotes. sanitize_recipients also deletes
            // angle brackets and semicolons, so '"Ann Lee" <5550100>;' becomes 'Ann Lee 5550100'.
            // remove_newline deletes CR and LF characters, which joins the lines of a multi-line
            // value directly.
            return charFilters => { return charFilters = AddLanguageSpecificCharFilters(indexRequest.analyzer)
                .PatternReplace("remove_quotes", x => x.Pattern("\"|\'").Replacement(""))
                .PatternReplace("sanitize_recipients", x => x.Pattern("[\"\'<>;]").Replacement(""))
                .PatternReplace("remove_newline", x => x.Pattern("\\r|\\n").Replacement(""));
            };
        }

        protected override Func<TypeMappingDescriptor<CallItem>, ITypeMapping> GetFieldMappings()
        {
            // AutoMap builds the base mapping, and the Properties calls override the listed
            // fields. Both party fields keep the index default analyzer at top level. They add an
            // "edge_ngrammed" subfield for prefix search and a "not_analyzed" subfield for
            // whole-value matching. The hash fields use not_analyzed directly, so each hash is one
            // lowercased token. Entities is nested, and Entity is a keyword field.
            return m => m.AutoMap().Properties(
              p => p
                  .Text(t => t.Name(n => n.RecieverNames).Fields(f => f.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").TermVector(TermVectorOption.WithPositionsOffsets))
                      .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))))
                  .Text(t => t.Name(n => n.CallInitiator).Fields(f => f.Text(W => W.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").TermVector(TermVectorOption.WithPositionsOffsets))
                      .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))))
                  .Text(t => t.Name(n => n.MessengerMD5).Analyzer("not_analyzed"))
                  .Text(t => t.Name(n => n.SHA1).Analyzer("not_analyzed"))
                  .Text(t => t.Name(n => n.SHA256).Analyzer("not_analyzed"))
                  .Text(t => t.Name(n => n.FolderID).Fields(f => f.Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))))
                  .Text(t => t.Name(n => n.FolderPath).Fields(f => f.Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))))
                  .Nested<EntityMetadataItem>(o => o.AutoMap()
                      .Name(n => n.Entities)
                      .Properties(p => p
                          .Keyword(k => k.Name(n => n.Entity))
           )
       )
   );
        }
    }
}
