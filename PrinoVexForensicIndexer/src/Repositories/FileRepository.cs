/*
 * Defines how the Elasticsearch index for file items is built and searched, through NEST: the
 * default sort, a set of custom analyzers with their token and char filters, the field mappings,
 * and the fields used for search and highlighting. The class fills in hooks of its generic
 * document repository base, which receives the settings, case ID and index name through the
 * constructor. Filters defined in GetTokenFilters and GetCharFilters are referred to by string
 * name in GetAnalyzers, and those analyzers are referred to by name in GetFieldMappings, so
 * renaming any of them in one method means renaming it everywhere. Language-specific filters are
 * added by base methods chosen by the request's analyzer value.
 */
#region #using Directives
using Nest;
using CreateIndexRequest = PrinoVex.Forensic.Common.IndexerParams.CreateIndexRequest;
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// Repository for FileItem documents; all behaviour here is configuration returned to the base
    /// class, with no fields of its own.
    /// </summary>
    public class FileRepository : DocumentRepository<FileItem>, IFileRepository
    {
        #region [Constructors]

        /// <summary>
        /// Passes the initialize settings, case ID and index name unchanged to the base
        /// constructor.
        /// </summary>
        public FileRepository(InitializeSettings InitializeSettings, long CaseID
            , string indexName)
            : base(InitializeSettings, CaseID, indexName)
        {
        }
        #endregion

        /// <summary>
        /// Builds a new list on every call, so a caller that adds more sorts does not change the
        /// default for later calls.
        /// </summary>
        public override List<ISort> GetDefaultSort()
        {
            List<ISort> DefaultSort = new List<ISort>();
            // Orders results by the indexed "modified" field, oldest first; the string must match
            // the field name as stored in the index, not the C# property name.
            DefaultSort.Add(new FieldSort() { Field = "modified", Order=SortOrder.Ascending });
            return DefaultSort;
        }

        #region [#313 Getting Proper Analyzer]
        /// <summary>
        /// Returns a callback that registers seven custom analyzers on the analyzers descriptor.
        /// Every analyzer starts from the language-specific filter lists, then adds its own
        /// tokenizer and filters; filters run in the order listed, char filters before the
        /// tokenizer and token filters after it.
        /// </summary>
        protected override Func<AnalyzersDescriptor, IPromise<IAnalyzers>>
             GetAnalyzers(CreateIndexRequest CreateIndexRequest)
        {
            return analyzer =>
            {
                // The returned object carries three lists (TokenFilters, CharFilters,
                // StemmingTokenFilters) chosen by the analyzer name in the index request; the
                // analyzers below only copy them.
                var analyzerFilters = GetLanguageSpecificAnalyzerFilters(CreateIndexRequest.analyzer);
                // Appends lowercase and trim after the language filters, and because every
                // analyzer copies TokenFilters, all seven analyzers lowercase and trim their
                // tokens. Each analyzer wraps the lists in a new List before adding its own
                // entries, so names added for one analyzer do not appear in the others.
                analyzerFilters.TokenFilters.AddRange(new string[] { "lowercase", "trim" });
                // The analyzer registered as "default" is the one Elasticsearch applies to text
                // fields that name no analyzer, such as FolderPath or Author below. The ngram
                // analyzers come in index/search pairs: at index time "report" becomes "r", "re",
                // "rep", "repo", "repor", "report", while the search twin has no edge-ngram
                // filter, so a query for "rep" stays one token and matches the stored prefix. In
                // the stemmed pair the Union drops duplicate filter names, and porter_stem runs
                // last on both sides so query and indexed terms are stemmed alike. The
                // keyword-tokenized analyzer keeps the whole value as one lowercased token,
                // truncated to 1024 characters.
                return analyzer
                //Case insensitive custom analyzer using tokenizer, lowercase and trim-functions
                //for SortableText fields
                .Custom("default", s => s
                .Tokenizer("standard")
                .Filters(new List<string>(analyzerFilters.TokenFilters))
                .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip" }))

                //Analyzer that leverages the tokenizer and stemming filters. It also supports
                //partial matches and wildcard searches because of the edge_ngram filter.
                .Custom("stemmer_edge_ngrammed", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters))
                         { "edge-ngram", "porter_stem" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" }))
                //Analyzer that leverages the tokenizer and stemming filters.
                .Custom("stemmer_edge_ngrammed_search", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters.Union(analyzerFilters.StemmingTokenFilters)) { "porter_stem" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" }))


                //Case insensitive custom analyzer using keyword tokenizer
                //(takes the entire String as a single token), lowercase and trim and truncate to length 1024-chars-functions
                //for sorted keyword fields e.g. names

                .Custom("not_analyzed", s => s
                   .Tokenizer("keyword")
                   .Filters(new List<string>(analyzerFilters.TokenFilters) { "truncate-length" })
                   .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_newline" }))
                //Analyzer that leverages the tokenizer and edge_ngram filter.
                .Custom("edge_ngrammed", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters) { "edge-ngram" })
                    .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" }))
                //Analyzer that leverages the tokenizer, but lacks the edge_ngram
                //filter.
                .Custom("edge_ngrammed_search", s => s
                    .Tokenizer("whitespace")
                    .Filters(new List<string>(analyzerFilters.TokenFilters))
                     .CharFilters(new List<string>(analyzerFilters.CharFilters) { "html_strip", "remove_quotes" }))

                .Custom("filename_analyzer", s => s
                                        .Tokenizer("standard")
                                        .Filters(new List<string>(analyzerFilters.TokenFilters))
                                        .CharFilters(new List<string>(analyzerFilters.CharFilters) { "filename_charfilter",
                                            "html_strip"}));
            };
        }
        /// <summary>
        /// Returns a callback that defines the two custom token filters named "edge-ngram" and
        /// "truncate-length", which GetAnalyzers refers to by those exact names.
        /// </summary>
        protected override Func<TokenFiltersDescriptor, IPromise<ITokenFilters>>
          GetTokenFilters(CreateIndexRequest indexRequest)
        {
            return tokenFilters => {
               // The chain starts from the descriptor returned by AddLanguageSpecificTokenFilters
               // for the request's analyzer value, so the language filters and the two filters
               // below end up in one set. Edge ngrams go up to 30 characters; PreserveOriginal
               // also keeps the full token, so a 40-character word is indexed both as its prefixes
               // up to length 30 and as the whole word. Truncate cuts each token to 1024
               // characters, which bounds the single-token values the keyword-tokenized analyzer
               // produces.
               tokenFilters=AddLanguageSpecificTokenFilters(indexRequest.analyzer)

                .EdgeNGram("edge-ngram", engm => engm
                        .MaxGram(30)
                        .PreserveOriginal()
                    )
                .Truncate("truncate-length", trunc => trunc
                        .Length(1024)
                    );
                // Returns the descriptor with the language filters and both custom filters; the
                // analyzers that name "edge-ngram" or "truncate-length" depend on this set.
                return tokenFilters;
                };
        }

        /// <summary>
        /// Returns a callback that defines three pattern-replace char filters, applied to raw text
        /// before tokenizing, plus the language-specific char filters.
        /// </summary>
        protected override Func<CharFiltersDescriptor, IPromise<ICharFilters>>
            GetCharFilters(CreateIndexRequest indexRequest)
        {
            return charFilters =>
            {
                // The C# strings give the regexes "|' for quotes, \. for a literal dot, and \r|\n
                // for line breaks. With filename_charfilter, "report.final.pdf" becomes "report
                // final pdf", which the standard tokenizer splits into three searchable words.
                // With remove_newline, "line1\r\nline2" becomes "line1line2", so the keyword
                // tokenizer yields one token without line breaks.
                charFilters = AddLanguageSpecificCharFilters(indexRequest.analyzer)
                    .PatternReplace("remove_quotes", x => x
                .Pattern("\"|'") // Pattern that detects quotes
                .Replacement("") // ... and replaces them with nothing.
                                 // Example: "it's" becomes "its".
                )
                // This filter replaces dots in a file name or an email address with spaces,
                // so that parts of names without spaces can be searched.
                .PatternReplace("filename_charfilter", x => x
                .Pattern("\\.") // Pattern that detects dots
                .Replacement(" ") // ... and replaces them with a space.
                )
                .PatternReplace("remove_newline", x => x
                .Pattern("\\r|\\n") // Pattern that detects line breaks
                .Replacement("") // ... and replaces them with nothing.
                );
                // Returns the descriptor carrying the language filters and all three pattern
                // filters; GetAnalyzers refers to them by name.
                return charFilters;
            };
        }
        #endregion

        /// <summary>
        /// Returns the type mapping for FileItem. Analyzer names used here must match those
        /// registered in GetAnalyzers, and sub-field names such as "stemmed" must match the paths
        /// used in the search and highlight field lists below.
        /// </summary>
        protected override Func<TypeMappingDescriptor<FileItem>, ITypeMapping>
            GetFieldMappings()
        {
            return m => m.AutoMap()
                    .Properties(p => p
                        .Keyword(t => t
                    .Name(n => n.ID)
                    .IgnoreAbove(1024)
                )
                        .Text(t => t
                            .Name(n => n.Name)
                            .Analyzer("filename_analyzer")
                            .Fields(f => f
                                    .Text(w => w
                                        .Name("edge_ngrammed")
                                        .Analyzer("edge_ngrammed")
                                        .SearchAnalyzer("edge_ngrammed_search")
                                    )
                                    .Text(tt => tt
                                        .Name("stemmed")
                                        .Analyzer("stemmer_edge_ngrammed")
                                        .SearchAnalyzer("stemmer_edge_ngrammed_search")
                                    )
                                    .Text(tt => tt
                                        .Name("not_analyzed")
                                        .Analyzer("not_analyzed")
                                        .TermVector(TermVectorOption.WithPositionsOffsets)
                                    )
                            )
                        )
                        .Text(t => t
                            .Name(n => n.FolderPath)
                            .Fields(f => f
                                    .Text(w => w
                                        .Name("not_analyzed")
                                        .Analyzer("not_analyzed")
                                    )
                            )
                        )
                        .Text(t => t
                            .Name(n => n.FolderID)
                            .Fields(f => f
                                    .Text(w => w
                                        .Name("not_analyzed")
                                        .Analyzer("not_analyzed")
                                    )
                            )
                        )
                        .Text(t => t
                            .Name(n => n.MD5)
                            .Analyzer("not_analyzed")
                        )
                        .Text(t => t
                            .Name(n => n.SHA1)
                            .Analyzer("not_analyzed")
                        )
                        .Text(t => t
                            .Name(n => n.SHA256)
                            .Analyzer("not_analyzed")
                        )
                        .Nested<EntityMetadataItem>(o => o
                            .AutoMap()
                            .Name(n => n.Entities)
                            .Properties(p2 => p2
                                .Keyword(k => k
                                    .Name(n => n.Entity)
                                )
                            )
                        )
                        .Object<MetaDataPropertiesContainer>(mc => mc
                            .Name(n => n.MetaDataProperties)
                            .Properties(mp => mp
                        .Object<TORTEZA.SysMessagingItems.MetaDataProperties>(o => o
                            .Name(n => n.BasicProperties)
                            .Properties(p2 => p2
                                .Text(t => t
                                .Name(n => n.AttributeAsString).Analyzer("not_analyzed")
                            )
                                .Text(t => t
                                .Name(n => n.Extension).Analyzer("not_analyzed")
                            )
                                .Text(t => t
                                .Name(n => n.Author)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.Subject)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                                        .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.Title)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                                        .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                        )
                        )
                        .Object<TORTEZA.SysMessagingItems.DocumentProperties>(o => o
                            .Name(n => n.CommonDocumentProperties)
                            .Properties(p2 => p2
                                .Text(t => t
                                    .Name(n => n.Application)
                                    .Fields(ff =>
                                            ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                            .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                    )
                                )
                                .Text(t => t
                                    .Name(n => n.Keywords)
                                    .Fields(ff =>
                                            ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                            .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                    )
                                )
                                .Text(t => t
                                    .Name(n => n.Version).Analyzer("not_analyzed")
                                )
                            )
                                )
                        .Object<TORTEZA.SysMessagingItems.PDFProperties>(o => o
                            .Name(n => n.PDFProperties)
                            .Properties(p2 => p2
                                .Text(t => t
                                    .Name(n => n.Information)
                                    .Fields(ff =>
                                            ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                            .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                    )
                                )
                                .Text(t => t
                                    .Name(n => n.PdfProducer)
                                    .Fields(ff =>
                                            ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                    )
                                )

                            )
                        )
                        .Object<TORTEZA.SysMessagingItems.OfficeMetaData>(o => o
                            .Name(n => n.OfficeProperties)
                            .Properties(p2 => p2
                                .Text(t => t
                                .Name(n => n.Categories)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                                        .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.Company)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.ContentCreated)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.ContentStatus)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.ContentType)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.LastAuthor)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.LastSavedBy)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.Manager)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )

                                .Text(t => t
                                .Name(n => n.RevisionNumber).Analyzer("not_analyzed")
                            )
                                .Text(t => t
                                .Name(n => n.Scale).Analyzer("not_analyzed")
                            )
                                .Text(t => t
                                .Name(n => n.PresnetaionFormat).Analyzer("not_analyzed")
                            )
                                .Text(t => t
                                .Name(n => n.Langauge).Analyzer("not_analyzed")
                            )
                                .Text(t => t
                                .Name(n => n.ProgramName).Analyzer("not_analyzed")
                            )
                        )
                        )
                        .Object<TORTEZA.SysMessagingItems.JpegImageProperties>(o => o
                            .Name(n => n.JpegImageProperties)
                            .Properties(p2 => p2
                                .Text(t => t
                                .Name(n => n.Artist)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.Make)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.Copyright)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.GPSLatitude)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )
                                .Text(t => t
                                .Name(n => n.GPSLongitude)
                                .Fields(ff =>
                                        ff.Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                                        .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                                )
                            )

                        )
                        )
                            )
                        )
                    );
        }

        /// <summary>
        /// Maps each search mode to the fields it queries. Every mode except stem search targets
        /// name and shortName.
        /// </summary>
        public override DefaultSearchFields GetDefaultFieldsForSearch()
        {
            // Stem search targets the .stemmed sub-fields, so the query text passes through
            // stemmer_edge_ngrammed_search and meets terms stemmed at index time; the other modes
            // query the top-level fields and their main analyzer.
            return new DefaultSearchFields()
            {
                GeneralSearch = new FieldList() { Fields = new string[] { "name", "shortName" } },
                FuzzySearch = new FieldList() { Fields = new string[] { "name", "shortName" } },
                ProximitySearch = new FieldList() { Fields = new string[] { "name", "shortName" } },
                RegexSearch = new FieldList() { Fields = new string[] { "name", "shortName" } },
                WildcardSearch = new FieldList() { Fields = new string[] { "name", "shortName" } },
                StemSearch = new FieldList() { Fields = new string[] { "name.stemmed", "shortName.stemmed" } },
            };
        }

        /// <summary>
        /// Lists the fields whose matches are highlighted. They cover both the plain and the
        /// stemmed forms, so highlighting also works for hits that come only from a stem search.
        /// </summary>
        protected override List<string> GetDefaultHighlightFields()
        {
            // A new list is built on every call, so a caller can change it without affecting later
            // calls.
            return new List<string> { "name", "shortName", "name.stemmed", "shortName.stemmed" };
        }

    }
}
