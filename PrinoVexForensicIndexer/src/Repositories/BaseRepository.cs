/*
 * Provides a generic base for Elasticsearch repositories of BaseItem documents, built on the NEST
 * client that the overridable GetElasticClient returns. Each instance is bound to one physical
 * index name and one case ID, and derives from them the alias "{caseID}_{indexName}". CreateAlias
 * puts a term filter on the caseID field behind that alias. Inserts write straight to the physical
 * index, while reads, counts, updates, searches, aggregations and deletes go through the alias and
 * so see only that case's documents once the alias exists. Index creation assembles analysis
 * settings and mappings from overridable hooks, and the language helpers define token filters and
 * name them in analyzer filter lists. Queries are built from a RuleGroup by QueryBuilder, seeded
 * with the subclass's default search fields where there are any.
 */
using log4net;
using Nest;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.Exceptions;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Indexer.Paging;
using Elasticsearch.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CreateIndexRequest = PrinoVex.Forensic.Common.IndexerParams.CreateIndexRequest;
using LanguageAnalyzer = PrinoVex.Forensic.Common.LanguageAnalyzer;
using Error = PrinoVex.Forensic.Common.Error;
// ReSharper disable All

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// The bulk insert and bulk update paths cast every T to IBaseItem to read its ID, so a T that
    /// does not implement IBaseItem throws InvalidCastException at runtime.
    /// </summary>
    public abstract class BaseRepository<T> : IBaseRepository<T>
        where T : BaseItem
    {
        #region Fields

        /// <summary>
        /// The physical index name. It is used for existence checks, creation, settings, refresh
        /// and inserts, and is the index the alias points at.
        /// </summary>
        protected readonly string _indexName;
        /// <summary>
        /// The case ID appears in three places: the alias name, the alias term filter on "caseID",
        /// and the background filter of significant-text aggregations.
        /// </summary>
        protected readonly long _caseID;
        /// <summary>
        /// The alias is fixed at construction. CreateAlias, CreateAliasAsync and DeleteAliasAsync
        /// rebuild the same string on their own, so both formats must stay identical.
        /// </summary>
        protected readonly string _alias;

        /// <summary>
        /// The field is static in a generic class, so each closed type BaseRepository&lt;T&gt; has
        /// its own logger field, set once by the static constructor for that T.
        /// </summary>
        protected static ILog _logger;

        #endregion

        #region Constructor

        static BaseRepository()
        {
            // This runs once per closed generic type, before the first instance or static member
            // of that type is used.
            _logger = Helper.GetLogger("IndexLogger", "IndexerLogger", null);
        }

        /// <summary>
        /// The arguments are not validated. A null or empty IndexName still produces an alias such
        /// as "7_", and every later index operation carries that value.
        /// </summary>
        protected BaseRepository(string IndexName, long CaseID)
        {
            _indexName = IndexName;
            _caseID = CaseID;
            // Example: CaseID 42 and IndexName "mail" give the alias "42_mail".
            _alias = $"{_caseID}_{_indexName}";
        }

        #endregion
        /// <summary>
        /// Returning null makes every query path skip SetDefaultSearchFields and use QueryBuilder's
        /// own defaults. Subclasses override this to name the fields that unqualified searches
        /// should hit.
        /// </summary>
        public virtual DefaultSearchFields GetDefaultFieldsForSearch()
        {
            return null;
        }

        /// <summary>
        /// Null or an empty list means highlighting covers only the fields named by the rules.
        /// GetHighlightingConfiguration checks for both cases.
        /// </summary>
        protected virtual List<string> GetDefaultHighlightFields()
        {
            return null;
        }

        /// <summary>
        /// Every method here that talks to the cluster dereferences this result without a null
        /// check. A concrete repository must override it, or those calls throw
        /// NullReferenceException.
        /// </summary>
        public virtual ElasticClient GetElasticClient()
        {
            return null;
        }

        /// <summary>
        /// Defines named token filters for one language. The names ("stopwords",
        /// "language-stemmer", "catalan_elision", "dutch_override", "greek_lowercase" and so on)
        /// are the ones that GetLanguageSpecificAnalyzerFilters lists, so a rename here must be
        /// mirrored there. The descriptor is chained and reassigned on each call.
        /// </summary>
        protected virtual TokenFiltersDescriptor AddLanguageSpecificTokenFilters(LanguageAnalyzer languageAnalyzer)
        {
            TokenFiltersDescriptor tokenFilter = new TokenFiltersDescriptor();

            // The stopwords filter is defined for every language and uses Elasticsearch's
            // predefined list named after the enum value. For example, french gives "_french_" and
            // cjk gives "_cjk_".
            tokenFilter = tokenFilter.Stop("stopwords", x => x.StopWords(new StopWords($"_{languageAnalyzer}_")));

            // An enum value without a case here gets only the stopwords filter. That applies to
            // persian and thai on purpose through their empty cases, and to any value not listed.
            switch (languageAnalyzer)
            {
                case LanguageAnalyzer.arabic:
                    // Most cases pass the enum name unchanged as the stemmer language. Arabic
                    // gives "arabic", which Elasticsearch resolves to its built-in stemmer for
                    // that language.
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.armenian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.basque:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.bengali:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.brazilian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.bulgarian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.catalan:
                    // Catalan adds an elision filter that strips the listed article prefixes.
                    // ArticlesCase(true) makes the article match case-insensitive, so an "L"
                    // prefix is removed as well as "l".
                    tokenFilter =
                        tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()))
                            .Elision("catalan_elision",
                                x => x.Articles("d", "l", "m", "n", "s", "t").ArticlesCase(true));
                    break;

                case LanguageAnalyzer.cjk:
                    // CJK has no stemmer. It defines a second stop filter with the English list,
                    // so mixed text loses both the CJK stop words and English ones such as "the".
                    tokenFilter = tokenFilter.Stop("stopwords_english", x => x.StopWords(new StopWords($"_{LanguageAnalyzer.english}_")));
                    break;

                case LanguageAnalyzer.czech:

                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.danish:

                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.dutch:

                    // The stemmer_override rules map each listed token to a fixed form and mark it
                    // as a keyword, so a stemmer later in the chain leaves it alone. For example,
                    // "ei" becomes "eier" and "fiets" stays "fiets".
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()))
                        .StemmerOverride("dutch_override", x => x.Rules("fiets=>fiets", "bromfiets=>bromfiets", "ei=>eier", "kind=>kinder"));
                    break;

                case LanguageAnalyzer.english:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.finnish:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.french:
                    // French, German, Italian, Portuguese and Spanish use the "light_" stemmer
                    // variant. For example, french gives the language "light_french". Elision then
                    // strips apostrophe prefixes such as "l'" and "qu'".
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language($"light_{languageAnalyzer}"))
                        .Elision("french_elision", x => x.Articles("l", "m", "t", "qu", "n", "s", "j", "d", "c", "jusqu", "quoiqu", "lorsqu", "puisqu").ArticlesCase(true));
                    break;

                case LanguageAnalyzer.galician:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.german:
                    // The "german_normalization" filter that the analyzer list names is an
                    // Elasticsearch built-in, so it is not defined here.
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language($"light_{languageAnalyzer}"));

                    break;

                case LanguageAnalyzer.greek:
                    // Greek needs the language-aware lowercase filter because of letters whose
                    // lowercase form depends on the language.
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()))
                        .Lowercase("greek_lowercase", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.hindi:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.hungarian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.indonesian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.irish:
                    // The Irish chain adds a stop filter named irish_hyphenation that drops the
                    // bare tokens "h", "n" and "t" regardless of case. It also adds elision of
                    // "d", "m" and "b", and an Irish-aware lowercase filter.
                    tokenFilter =
                        tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()))
                            .Stop("irish_hyphenation", x => x.StopWords("h", "n", "t").IgnoreCase(true))
                            .Elision("irish_elision", x => x.Articles("d", "m", "b").ArticlesCase(true))
                            .Lowercase("irish_lowercase", x => x.Language(languageAnalyzer.ToString()));
                    break;

                case LanguageAnalyzer.italian:
                    // Italian uses the light stemmer plus a long elision list that covers
                    // contracted articles and prepositions such as "dell" and "sull".
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language($"light_{languageAnalyzer}"))
                        .Elision("italian_elision", x=>x.Articles("c", "l", "all", "dall", "dell", "nell", "sull", "coll", "pell", "gl", "agl", "dagl", "degl", "negl", "sugl", "un", "m", "t", "s", "v", "d").ArticlesCase(true));
                    break;

                case LanguageAnalyzer.latvian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.lithuanian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.norwegian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));
                    break;

                // Persian defines no token filter beyond stopwords. Its zero-width handling is
                // done by the char filter from AddLanguageSpecificCharFilters.
                case LanguageAnalyzer.persian:
                    break;

                case LanguageAnalyzer.portuguese:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language($"light_{languageAnalyzer}"));
                    break;

                case LanguageAnalyzer.romanian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.russian:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.sorani:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.spanish:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language($"light_{languageAnalyzer}"));

                    break;

                case LanguageAnalyzer.swedish:
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()));

                    break;

                case LanguageAnalyzer.turkish:
                    // Turkish adds a language-aware lowercase filter, because the dotted and
                    // dotless i lowercase differently in Turkish than in the default rules.
                    tokenFilter = tokenFilter.Stemmer("language-stemmer", x => x.Language(languageAnalyzer.ToString()))
                        .Lowercase("turkish_lowercase", x => x.Language(languageAnalyzer.ToString()));

                    break;

                // Thai gets only the stopwords filter defined above.
                case LanguageAnalyzer.thai:

                    break;

            }
            return tokenFilter;
        }

        /// <summary>
        /// Lists, by name, the filters an analyzer should use for a language. Custom names must
        /// match filters defined in AddLanguageSpecificTokenFilters or
        /// AddLanguageSpecificCharFilters. Names such as "decimal_digit", "cjk_width",
        /// "cjk_bigram", "apostrophe" and the *_normalization filters are Elasticsearch built-ins.
        /// Stemming filters go in their own StemmingTokenFilters list, apart from TokenFilters. An
        /// enum value with no case returns an AnalyzerFilter with its constructor defaults.
        /// </summary>
        protected virtual AnalyzerFilter GetLanguageSpecificAnalyzerFilters(LanguageAnalyzer languageAnalyzer)
        {
            AnalyzerFilter analyzerOptions = new AnalyzerFilter();
            switch (languageAnalyzer)
            {
                case LanguageAnalyzer.arabic:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "decimal_digit", "arabic_normalization", "arabic_normalization" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.armenian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.basque:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.bengali:
                    analyzerOptions.TokenFilters = new List<string>() { "decimal_digit", "indic_normalization", "bengali_normalization", "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.brazilian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.bulgarian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.catalan:
                    analyzerOptions.TokenFilters = new List<string>() { "catalan_elision", "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.cjk:
                    // CJK sets no StemmingTokenFilters, matching the missing stemmer definition.
                    // It lists both stop filters that AddLanguageSpecificTokenFilters defines for
                    // it.
                    analyzerOptions.TokenFilters = new List<string>() { "cjk_width", "cjk_bigram", "stopwords", "stopwords_english" };
                    break;

                case LanguageAnalyzer.czech:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.danish:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.dutch:
                    // The "dutch_override" entry only resolves if the index settings also include
                    // the token filters built for dutch.
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "dutch_override" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.english:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.finnish:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.french:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "french_elision" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.galician:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };
                    break;

                case LanguageAnalyzer.german:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "german_normalization" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.greek:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "greek_lowercase" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.hindi:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "decimal_digit", "indic_normalization", "hindi_normalization" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.hungarian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.indonesian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.irish:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "irish_hyphenation", "irish_elision", "irish_lowercase" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.italian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "italian_elision" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.latvian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.lithuanian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.norwegian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.persian:
                    // Persian is the only language that sets CharFilters. The name
                    // "zero_width_spaces" must match the mapping char filter defined in
                    // AddLanguageSpecificCharFilters. There is no stemming list, as there is for
                    // thai and cjk.
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "decimal_digit", "arabic_normalization", "persian_normalization" };
                    analyzerOptions.CharFilters = new List<string>() { "zero_width_spaces" };
                    break;

                case LanguageAnalyzer.portuguese:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.romanian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.russian:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.sorani:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "sorani_normalization", "decimal_digit" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.spanish:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.swedish:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.turkish:
                    // "apostrophe" is a built-in filter. It removes everything after an
                    // apostrophe, which splits Turkish suffixes from proper nouns before
                    // lowercasing.
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "apostrophe", "turkish_lowercase" };
                    analyzerOptions.StemmingTokenFilters = new List<string>() { "language-stemmer" };

                    break;

                case LanguageAnalyzer.thai:
                    analyzerOptions.TokenFilters = new List<string>() { "stopwords", "decimal_digit" };

                    break;
            }
            return analyzerOptions;
        }

        /// <summary>
        /// Only persian gets a char filter. For every other language the returned descriptor
        /// defines none.
        /// </summary>
        protected virtual CharFiltersDescriptor AddLanguageSpecificCharFilters(
            LanguageAnalyzer languageAnalyzer)
        {
            CharFiltersDescriptor charFilters = new CharFiltersDescriptor();
            switch (languageAnalyzer)
            {
                case LanguageAnalyzer.persian:
                    charFilters = charFilters.Mapping("zero_width_spaces",
                        x => x.Mappings("\\u200C=>\\u0020"));
                    break;
            }
            return charFilters;
        }

        /// <summary>
        /// Search sets this list as the sort on every request. Subclasses override it to sort by
        /// their own fields.
        /// </summary>
        public virtual List<ISort> GetDefaultSort()
        {
            return new List<ISort>() { new FieldSort() { Field = "_score", Order = SortOrder.Ascending } };
        }
        /// <summary>
        /// Creates the physical index with one shard and no replicas. Its analysis settings come
        /// from the GetCharFilters, GetTokenFilters and GetAnalyzers hooks, and its mapping from
        /// GetFieldMappings. The char and token filter hooks return null in this class, and
        /// subclasses supply them.
        /// </summary>
        public virtual bool CreateIndex(CreateIndexRequest CreateIndexRequest)
        {
            var client = GetElasticClient();

            // If the index already exists the method returns true straight away. Changed analyzers
            // or mappings in the request are then not applied to that index.
            if (client.Indices.Exists(_indexName).Exists)
                return true;

            var response = client.Indices.Create(_indexName,
                index => index.Settings(setting => setting.Analysis(anaysis => anaysis
                            .CharFilters(GetCharFilters(CreateIndexRequest))
                            .TokenFilters(GetTokenFilters(CreateIndexRequest))
                            .Analyzers(GetAnalyzers(CreateIndexRequest)))
                        .NumberOfReplicas(0).NumberOfShards(1)).Map<T>(GetFieldMappings()));
            // A failed create returns false rather than throwing. The caller has to check the
            // result.
            return response != null && response.IsValid;
        }

        /// <summary>
        /// Defines a custom analyzer named "default", which Elasticsearch applies to text fields
        /// that have no analyzer of their own. The tokenizer name is the enum value's text, and
        /// lowercase is the only filter.
        /// </summary>
        protected virtual Func<AnalyzersDescriptor, IPromise<IAnalyzers>> GetAnalyzers(CreateIndexRequest CreateIndexRequest)
        {
            return analyzer => analyzer.Custom("default", ca => ca
                                    .Tokenizer(CreateIndexRequest.tokenizer.ToString())
                                    .Filters("lowercase"));
        }

        protected virtual Func<CharFiltersDescriptor, IPromise<ICharFilters>> GetCharFilters(CreateIndexRequest indexRequest)
        {
            return null;

        }
        protected virtual Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> GetTokenFilters(CreateIndexRequest indexRequest)
        {
            return null;
        }

        /// <summary>
        /// AutoMap infers the field types from T's public properties. Subclasses override this to
        /// add explicit mappings, for example through GeneratePropertyMappingsFromConfig.
        /// </summary>
        protected virtual Func<TypeMappingDescriptor<T>, ITypeMapping> GetFieldMappings()
        {
            return m => m.AutoMap();
        }

        /// <summary>
        /// Builds a text field mapping from config. The lambda ignores its incoming descriptor and
        /// returns a new one. Besides the main field, up to three subfields can be added, named
        /// "edge_ngrammed", "not_analyzed" and "stemmed", which queries address as
        /// "&lt;field&gt;.edge_ngrammed" and so on. The analyzer names used here, including the
        /// defaults, must exist in the index's analysis settings or index creation fails.
        /// </summary>
        protected virtual Func<TextPropertyDescriptor<T>, ITextProperty> GetTextPropertyDescriptor(PropertyMappingConfig propertyConfig)
        {
            return t =>
            {
                TextPropertyDescriptor<T> propertyDescriptor = new TextPropertyDescriptor<T>();
                // The property is looked up by its exact, case-sensitive public name on T, so the
                // config's Property must match the C# property name.
                var propertyinfo = typeof(T).GetProperty(propertyConfig.Property);
                // Building the name from the PropertyInfo makes the field name follow the client's
                // property-name inference rather than the raw config string.
                propertyDescriptor.Name(new PropertyName(propertyinfo));
                if (!string.IsNullOrEmpty(propertyConfig.Analyzer))
                    propertyDescriptor.Analyzer(propertyConfig.Analyzer);

                // Term vectors with positions and offsets let the fast vector highlighter work on
                // the field, at the cost of a larger index.
                if (propertyConfig.StoreTermVectors)
                    propertyDescriptor.TermVector(TermVectorOption.WithPositionsOffsets);

                // The collected subfields are attached even when none were enabled. In that case
                // the field simply has no subfields.
                var multiFields = new PropertiesDescriptor<T>();
                if (propertyConfig.EdgeNGram != null && propertyConfig.EdgeNGram.Apply)
                {
                    // When the config leaves the analyzers empty, the defaults are "edge_ngrammed"
                    // for indexing and "edge_ngrammed_search" for searching. Using a separate
                    // search analyzer stops the query text itself from being cut into n-grams.
                    var analyzer = string.IsNullOrEmpty(propertyConfig.EdgeNGram.Analyzer) ? "edge_ngrammed" : propertyConfig.EdgeNGram.Analyzer;
                    var searchAnalyzer = string.IsNullOrEmpty(propertyConfig.EdgeNGram.SearchAnalyzer)
                        ? "edge_ngrammed_search"
                        : propertyConfig.EdgeNGram.SearchAnalyzer;

                    var nGramProperty = new TextPropertyDescriptor<T>().Name("edge_ngrammed").Analyzer(analyzer).SearchAnalyzer(searchAnalyzer);
                    if (propertyConfig.EdgeNGram.StoreTermVectors)
                        nGramProperty.TermVector(TermVectorOption.WithPositionsOffsets);

                    multiFields.Text(x => nGramProperty);
                }
                if (propertyConfig.NotAnalyzed != null && propertyConfig.NotAnalyzed.Apply)
                {
                    // "not_analyzed" here is only an analyzer name. The subfield is still a text
                    // field, so whatever that analyzer does decides how the value is tokenized.
                    var analyzer = string.IsNullOrEmpty(propertyConfig.NotAnalyzed.Analyzer) ? "not_analyzed" : propertyConfig.NotAnalyzed.Analyzer;
                    var notAnalyzedProperty = new TextPropertyDescriptor<T>().Name("not_analyzed").Analyzer(analyzer);

                    // No default search analyzer is set for this subfield. Without one in the
                    // config, Elasticsearch uses the index analyzer at search time too.
                    if (!string.IsNullOrEmpty(propertyConfig.NotAnalyzed.SearchAnalyzer))
                        notAnalyzedProperty.SearchAnalyzer(propertyConfig.NotAnalyzed.SearchAnalyzer);

                    if (propertyConfig.NotAnalyzed.StoreTermVectors)
                        notAnalyzedProperty.TermVector(TermVectorOption.WithPositionsOffsets);

                    multiFields.Text(x => notAnalyzedProperty);
                }

                if (propertyConfig.Stem != null && propertyConfig.Stem.Apply)
                {
                    // The default analyzers are "stemmer_edge_ngrammed" and
                    // "stemmer_edge_ngrammed_search", and the subfield is named "stemmed".
                    var analyzer = string.IsNullOrEmpty(propertyConfig.Stem.Analyzer) ? "stemmer_edge_ngrammed" : propertyConfig.Stem.Analyzer;
                    var searchAnalyzer = string.IsNullOrEmpty(propertyConfig.Stem.SearchAnalyzer)
                        ? "stemmer_edge_ngrammed_search"
                        : propertyConfig.Stem.SearchAnalyzer;
                    var stemProperty = new TextPropertyDescriptor<T>().Name("stemmed").Analyzer(analyzer).SearchAnalyzer(searchAnalyzer);

                    if (propertyConfig.Stem.StoreTermVectors)
                        stemProperty.TermVector(TermVectorOption.WithPositionsOffsets);

                    multiFields.Text(x => stemProperty);
                }

                propertyDescriptor.Fields(f => multiFields);
                return propertyDescriptor;
            };
        }

        /// <summary>
        /// A keyword mapping from config sets only the field name. Analyzer, term vector and
        /// subfield settings in the config are ignored for keywords.
        /// </summary>
        protected virtual Func<KeywordPropertyDescriptor<T>, IKeywordProperty> GetKeywordPropertyDescriptor(PropertyMappingConfig propertyConfig)
        {
            return k =>
            {
                KeywordPropertyDescriptor<T> keywordPropertyDescriptor = new KeywordPropertyDescriptor<T>();
                var propertyinfo = typeof(T).GetProperty(propertyConfig.Property);
                keywordPropertyDescriptor = keywordPropertyDescriptor.Name(new PropertyName(propertyinfo)); return keywordPropertyDescriptor;
            };
        }
        /// <summary>
        /// Adds one mapping per config entry to the caller's properties descriptor, which is
        /// changed in place. Only Text and Keyword field types are handled, and entries of any
        /// other MappingType are skipped silently.
        /// </summary>
        protected void GeneratePropertyMappingsFromConfig(IEnumerable<PropertyMappingConfig> PropertyMappings, PropertiesDescriptor<T> properties)
        {
            foreach (var item in PropertyMappings)
            {
                switch (item.FieldType)
                {
                    case MappingType.Text:
                        properties.Text(GetTextPropertyDescriptor(item));
                        break;

                    case MappingType.Keyword:
                        properties.Keyword(GetKeywordPropertyDescriptor(item));
                        break;
                }
            }
        }

        /// <summary>
        /// This path does not use the overridable hooks. It names a single custom analyzer from
        /// CreateIndexRequest.analyzer instead of "default", defines no char or token filters, and
        /// always uses AutoMap. An index created here can therefore differ from one created by
        /// CreateIndex with the same request. The existence check is still a synchronous call.
        /// </summary>
        public virtual async Task<bool> CreateIndexAsync(CreateIndexRequest CreateIndexRequest)
        {
            var client = GetElasticClient();

            if (client.Indices.Exists(_indexName).Exists)
                return true;

            var response = await client.Indices.CreateAsync(_indexName,
                index => index.Settings(setting => setting.Analysis(anaysis => anaysis
                            .Analyzers(analyzer => analyzer.Custom(CreateIndexRequest.analyzer.ToString(), ca => ca
                                    .Tokenizer(CreateIndexRequest.tokenizer.ToString())
                                    .Filters("lowercase")))).NumberOfReplicas(0).NumberOfShards(1))
                        .Map<T>(mp => mp.AutoMap()));
            return response != null && response.IsValid;
        }

        /// <summary>
        /// A value of -1 maps to Time.MinusOne, which turns periodic refresh off. Any other value
        /// is taken as whole seconds, so 30 becomes a 30s interval. The setting applies to the
        /// physical index, not the alias.
        /// </summary>
        public virtual bool SetRefreshInterval(int Seconds)
        {
            var client = GetElasticClient();
            var indexSettingsRequest = new UpdateIndexSettingsRequest(_indexName) { IndexSettings = new IndexSettings() };
            indexSettingsRequest.IndexSettings.RefreshInterval = Seconds == -1 ? Time.MinusOne : new Time(Seconds, TimeUnit.Second);

            var response = client.Indices.UpdateSettings(indexSettingsRequest);
            return response != null && response.IsValid;
        }

        /// <summary>
        /// An explicit refresh makes documents written since the last refresh visible to searches
        /// and counts through the alias.
        /// </summary>
        public bool RefreshIndex()
        {
            var client = GetElasticClient();

            var response = client.Indices.Refresh(_indexName);
            return response != null && response.IsValid;
        }

        #region Alias

        /// <summary>
        /// Creates the filtered alias that the read and update paths depend on. Queries through it
        /// only match documents whose "caseID" term equals this repository's case ID. The literal
        /// "caseID" must match the mapped field name in the index.
        /// </summary>
        public bool CreateAlias()
        {
            var client = GetElasticClient();
            var AliasDescriptor = $"{_caseID}_{_indexName}";
            var response = client.Indices.PutAlias(_indexName, AliasDescriptor, a => a
                                .Filter<T>(f => f.Term(x => x.Field("caseID").Value(_caseID))));

            return response != null && response.IsValid;
        }

        public async Task<bool> CreateAliasAsync()
        {
            var client = GetElasticClient();
            var AliasDescriptor = $"{_caseID}_{_indexName}";
            // Same filtered alias as CreateAlias, sent asynchronously.
            var response = await client.Indices.PutAliasAsync(_indexName, AliasDescriptor, a => a
                                .Filter<T>(f => f.Term(x => x.Field("caseID").Value(_caseID))));

            return response != null && response.IsValid;
        }

        /// <summary>
        /// Removes this case's alias from the physical index. After this, GetByID, counts,
        /// searches, updates and deletes through the alias fail until the alias is created again.
        /// </summary>
        public async Task<bool> DeleteAliasAsync()
        {
            var client = GetElasticClient();
            var AliasDescriptor = $"{_caseID}_{_indexName}";
            var response = await client.Indices.DeleteAliasAsync(_indexName, AliasDescriptor, a => a
                                .Index(_indexName));

            return response != null && response.IsValid;
        }
        #endregion

        #region CRUD
        /// <summary>
        /// Indexes documents in parallel batches through BulkAll and blocks the caller until the
        /// whole set is done. Failed documents are retried with back-off, and documents that still
        /// fail are logged and dropped. An error from the observable is rethrown on the calling
        /// thread. Otherwise the method returns true, even if some documents were dropped.
        /// </summary>
        public virtual bool Insert(IEnumerable<T> entityList)
        {
            // For example, 120 documents are sent as batches of 50, 50 and 20, with up to one
            // batch in flight per processor.
            int BatchSize = 50;
            var client = GetElasticClient();
            var bulkAll = client.BulkAll(entityList, b => b
                        .BufferToBulk((descriptor, buffer) =>
                        {
                            foreach (var document in buffer)
                            {
                                var item = (IBaseItem)document;
                                // The document ID comes from IBaseItem.ID, so inserting a document
                                // whose ID already exists replaces it.
                                descriptor.Index<T>(d => d
                                    .Index(_indexName)
                                    .Document(document)
                                    .Id(item.ID));
                            }
                        })
                        .MaxDegreeOfParallelism(Environment.ProcessorCount)
                        .BackOffRetries(5)
                        .BackOffTime("20s")
                        .Size(BatchSize)
                        .RetryDocumentPredicate((bulkResponseItem, mailItem) =>
                        {
                            // Every failed item is eligible for retry, up to 5 retries spaced by
                            // the 20 second back-off.
                            return true;
                        })
                        .DroppedDocumentCallback((bulkResponseItem, doc) =>
                        {
                            // This is reached only after a document has used up its retries. It is
                            // written to both the log and the console and is not thrown.
                            _logger.Error($"Unable to index: {bulkResponseItem} {doc}");
                            Console.WriteLine($"Unable to index: {bulkResponseItem} {doc}");
                        })
                    );
            // The event turns the push-based BulkAll observable into a blocking call. Both the
            // error and the completion callbacks set it, so WaitOne returns in either case.
            var waitHandle = new ManualResetEvent(false);
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var observer = new BulkAllObserver(
                response => { },
                exception =>
                {
                    _logger.Error($"Index : {_indexName} => IndexBulkObservable::OnError", exception);
                    // Capturing the exception keeps its original stack trace for the rethrow on
                    // the waiting thread.
                    exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                    waitHandle.Set();
                },
                () => { waitHandle.Set(); });
            bulkAll.Subscribe(observer);
            // WaitOne has no timeout, so the caller waits as long as the bulk operation, including
            // all retries, takes.
            waitHandle.WaitOne();
            // On error this rethrows the captured exception. On normal completion the captured
            // value is null and nothing happens.
            exceptionDispatchInfo?.Throw();

            return true;
        }

        /// <summary>
        /// No ID is passed here, which leaves the document ID to the client's inference from T. The
        /// bulk paths set it from IBaseItem.ID instead.
        /// </summary>
        public virtual bool Insert(T entity)
        {
            var client = GetElasticClient();

            var response = client.Index(entity, ind => ind.Index(_indexName));
            return response != null && response.IsValid;
        }

        /// <summary>
        /// Sends every document in a single bulk request, with no batching, retries or parallelism.
        /// The response is invalid, and the method returns false, if the request fails or any item
        /// inside it errors.
        /// </summary>
        public virtual async Task<bool> InsertAsync(IEnumerable<T> entityList)
        {
            var client = GetElasticClient();
            var bulk = new BulkDescriptor();

            foreach (var document in entityList)
            {
                var item = (IBaseItem)document;
                bulk.Index<T>(d => d
                     .Index(_indexName)
                     .Document(document)
                     .Id(item.ID));
            }

            var response = await client.BulkAsync(bulk);
            return response != null && response.IsValid;
        }

        public virtual async Task<bool> InsertAsync(T entity)
        {
            var client = GetElasticClient();

            var response = await client.IndexAsync(entity, ind => ind.Index(_indexName));
            return response != null && response.IsValid;
        }

        public virtual List<T> GetAll()
        {
            throw new NotSupportedException();
        }

        public virtual PagedList<T> GetAll(PagingParams pagingParams, FilterParams filterParams)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads only the _source through the case alias, so a document from another case is not
        /// found. Not-found and any other failure both return null rather than throwing.
        /// </summary>
        public virtual T GetByID(string ID)
        {
            var client = GetElasticClient();

            var response = client.Source<T>(ID, g => g.Index(Indices.Index(_alias)));
            if (response != null && response.IsValid)
                return response.Body;

            return null;
        }

        /// <summary>
        /// A missing physical index is logged and counted as 0 instead of throwing, unlike Search
        /// and Aggregate, which throw IndexerException. The count itself runs through the alias
        /// using the query built from the RuleGroup.
        /// </summary>
        public virtual int GetCount(RuleGroup RuleGroup)
        {
            var client = GetElasticClient();
            if (!client.Indices.Exists(_indexName).Exists)
            {
                _logger.Error("Index " + _indexName + " does not exist");
                return 0;
            }
            var count = new CountRequest(Indices.Index(_alias));
            IQueryBuilder queryBuilder = new QueryBuilder();
            // When the subclass supplies default search fields, the builder is seeded with them
            // before the filter is applied. The same seeding appears in every query path except
            // delete-by-query.
            DefaultSearchFields defaultSearchFields = GetDefaultFieldsForSearch();
            if (defaultSearchFields != null)
                queryBuilder = queryBuilder.SetDefaultSearchFields(defaultSearchFields);
            var query = queryBuilder.SetFilter(RuleGroup).Build();

            count.Query = query;
            var response = client.Count(count);
            return (int)response.Count;
        }

        public virtual Task<List<T>> GetAllAsync()
        {
            throw new NotSupportedException();
        }

        public virtual async Task<T> GetByIDAsync(string ID)
        {
            var client = GetElasticClient();

            var response = await client.SourceAsync<T>(ID, g => g.Index(Indices.Index(_alias)));
            if (response != null && response.IsValid)
                return response.Body;

            return null;
        }

        /// <summary>
        /// Async form of GetCount with the same 0-on-missing-index rule. The existence check is
        /// still synchronous.
        /// </summary>
        public virtual async Task<int> GetCountAsync(RuleGroup RuleGroup)
        {
            var client = GetElasticClient();
            if (!client.Indices.Exists(_indexName).Exists)
            {
                _logger.Error("Index " + _indexName + " does not exist");
                return 0;
            }

            var count = new CountRequest(Indices.Index(_alias));
            IQueryBuilder queryBuilder = new QueryBuilder();
            DefaultSearchFields defaultSearchFields = GetDefaultFieldsForSearch();
            if (defaultSearchFields != null)
                queryBuilder = queryBuilder.SetDefaultSearchFields(defaultSearchFields);

            var query = queryBuilder.SetFilter(RuleGroup).Build();

            count.Query = query;
            var response = await client.CountAsync(count);
            return (int)response.Count;
        }

        /// <summary>
        /// A partial update: Doc sends the entity's serialized fields, and Elasticsearch merges
        /// them into the stored document found by ID through the alias.
        /// </summary>
        public virtual bool Update(string Id, T entity)
        {
            var client = GetElasticClient();
            var response = client.Update<T, T>(new DocumentPath<T>(new Id(Id)), update => update.Index(_alias).Doc(entity));
            return response != null && response.IsValid;
        }

        /// <summary>
        /// Unlike the single-entity Update, this uses bulk index operations, so each stored
        /// document is replaced whole rather than merged. All documents go in one request through
        /// the alias.
        /// </summary>
        public virtual bool Update(List<T> entityList)
        {
            var client = GetElasticClient();

            var bulkDescriptor = new BulkDescriptor();

            foreach (var document in entityList)
            {
                var item = (IBaseItem)document;
                bulkDescriptor.Index<T>(d => d
                     .Index(_alias)
                     .Document(document)
                     .Id(item.ID));
            }

            var response = client.Bulk(bulkDescriptor);
            return response != null && response.IsValid;
        }

        public virtual async Task<bool> UpdateAsync(string Id, T entity)
        {
            var client = GetElasticClient();
            var response = await client.UpdateAsync<T, T>(new DocumentPath<T>(new Id(Id)), update => update.Index(_alias).Doc(entity));
            return response != null && response.IsValid;
        }

        /// <summary>
        /// Async form of the bulk replace. It also returns false if any item in the bulk fails.
        /// </summary>
        public virtual async Task<bool> UpdateAsync(List<T> entityList)
        {
            var client = GetElasticClient();

            var bulkDescriptor = new BulkDescriptor();

            foreach (var document in entityList)
            {
                var item = (IBaseItem)document;
                bulkDescriptor.Index<T>(d => d
                     .Index(_alias)
                     .Document(document)
                     .Id(item.ID));
            }

            var response = await client.BulkAsync(bulkDescriptor);
            return response != null && response.IsValid;
        }

        /// <summary>
        /// Updates every document that the RuleGroup query matches through the alias. With
        /// Conflicts.Proceed, documents changed during the run are counted as conflicts and skipped
        /// rather than aborting the whole request. The pipeline and script are optional, and if
        /// neither is given the matched documents are reindexed unchanged.
        /// </summary>
        public bool UpdateByQuery(RuleGroup RuleGroup, string PipelineToUse = "", Script Script = null)
        {
            IQueryBuilder queryBuilder = new QueryBuilder();
            DefaultSearchFields defaultSearchFields = GetDefaultFieldsForSearch();
            if (defaultSearchFields != null)
                queryBuilder = queryBuilder.SetDefaultSearchFields(defaultSearchFields);
            var query = queryBuilder.SetFilter(RuleGroup).Build();

            var updateByQueryRequest = new UpdateByQueryRequest(Indices.Index(_alias))
            {
                Query = query,
                Conflicts = Conflicts.Proceed,
            };

            if (!string.IsNullOrEmpty(PipelineToUse))
                updateByQueryRequest.Pipeline = PipelineToUse;

            if (Script != null)
            {
                // The script runs as Painless. The enum name is lowercased to "painless", the
                // language string Elasticsearch expects, and the project's Script supplies the
                // source and parameters.
                updateByQueryRequest.Script = new InlineScript(Script.Source)
                {
                    Params = Script.Params,
                    Lang = ScriptLang.Painless.ToString().ToLower()
                };
            }
            var client = GetElasticClient();
            var response = client.UpdateByQuery(updateByQueryRequest);
            return response != null && response.IsValid;
        }

        /// <summary>
        /// Async form of UpdateByQuery with identical request construction.
        /// </summary>
        public async Task<bool> UpdateByQueryAsync(RuleGroup RuleGroup, string PipelineToUse = "", Script Script = null)
        {
            IQueryBuilder queryBuilder = new QueryBuilder();
            DefaultSearchFields defaultSearchFields = GetDefaultFieldsForSearch();
            if (defaultSearchFields != null)
                queryBuilder = queryBuilder.SetDefaultSearchFields(defaultSearchFields);
            var query = queryBuilder.SetFilter(RuleGroup).Build();

            var updateByQueryRequest = new UpdateByQueryRequest(Indices.Index(_alias))
            {
                Query = query,
                Conflicts = Conflicts.Proceed,
            };

            if (!string.IsNullOrEmpty(PipelineToUse))
                updateByQueryRequest.Pipeline = PipelineToUse;

            if (Script != null)
            {
                updateByQueryRequest.Script = new InlineScript(Script.Source)
                {
                    Params = Script.Params,
                    Lang = ScriptLang.Painless.ToString().ToLower()
                };
            }
            var client = GetElasticClient();
            var response = await client.UpdateByQueryAsync(updateByQueryRequest);
            return response != null && response.IsValid;
        }

        public virtual void Delete(T entity)
        {
            throw new NotSupportedException();
        }

        public virtual void Delete(List<T> entityList)
        {
            throw new NotSupportedException();
        }

        public virtual Task DeleteAsync(T entity)
        {
            throw new NotSupportedException();
        }

        public virtual Task DeleteAsync(List<T> entityList)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deletes every document in this case that matches the RuleGroup. Unlike the
        /// boolean-returning write methods, a failed or missing response throws IndexerException
        /// with the FailedToDeleteByQuery code and the client's original exception text.
        /// </summary>
        public virtual void Delete(RuleGroup ruleGroup)
        {
            var client = GetElasticClient();

            var request = GetDeleteByQueryRequest(ruleGroup);
            var response = client.DeleteByQuery(request);
            if (response == null || !response.IsValid)
                throw new IndexerException($"Failed to delete by query. Exception : {response?.OriginalException}", new Error(ErrorCode.FailedToDeleteByQuery));
        }

        /// <summary>
        /// Async form of the delete-by-query, with the same exception on failure.
        /// </summary>
        public virtual async Task DeleteAsync(RuleGroup ruleGroup)
        {
            var client = GetElasticClient();

            var request = GetDeleteByQueryRequest(ruleGroup);
            var response = await client.DeleteByQueryAsync(request);
            if (response == null || !response.IsValid)
                throw new IndexerException($"Failed to delete by query. Exception : {response?.OriginalException}", new Error(ErrorCode.FailedToDeleteByQuery));
        }
        #endregion

        /// <summary>
        /// Builds but does not send the search request: the client, request and paging parameters
        /// are handed to PagedList. A missing physical index throws IndexerException with
        /// IndexNotFound. The query runs through the alias, sort comes from GetDefaultSort, and
        /// highlighting is on by default.
        /// </summary>
        public virtual PagedList<T> Search(RuleGroup RuleGroup, PagingParams pagingParams, string SelectFields = null, string ExcludeFields = null, bool EnableSearchHighlighting = true)
        {
            var client = GetElasticClient();
            if (!client.Indices.Exists(_indexName).Exists)
                throw new IndexerException("Index " + _indexName + " does not exist", new Error(ErrorCode.IndexNotFound));

            var searchRequest = new SearchRequest<T>(Indices.Index(_alias));
            IQueryBuilder queryBuilder = new QueryBuilder();

            DefaultSearchFields defaultSearchFields = GetDefaultFieldsForSearch();
            if (defaultSearchFields != null)
            {
                queryBuilder = queryBuilder.SetDefaultSearchFields(defaultSearchFields);
            }

            var query = queryBuilder.SetFilter(RuleGroup).Build();

            searchRequest.Query = query;
            // Source filtering is set only when at least one of the two strings is non-empty.
            // Otherwise the hits return their full _source.
            if (!string.IsNullOrEmpty(SelectFields) || !string.IsNullOrEmpty(ExcludeFields))
            {
                searchRequest.Source = new SourceFilter() { Includes = SelectFields, Excludes = ExcludeFields };
            }

            searchRequest.Sort = GetDefaultSort();

            if (EnableSearchHighlighting)
            {
                // Highlighting is derived from the same RuleGroup as the query, so the highlighted
                // fields follow the fields being searched.
                searchRequest.Highlight = GetHighlightingConfiguration(RuleGroup);
            }

            var searchResponse = new PagedList<T>(client, searchRequest, pagingParams);

            return searchResponse;
        }

        /// <summary>
        /// Additional Fields and Size can be configured from below
        /// https://www.elastic.co/blog/you-know-for-search-what-is-fragmentation
        /// </summary>
        private IHighlight GetHighlightingConfiguration(RuleGroup RuleGroup)
        {
            // Collects the FieldToHighlight of every rule in every group that RuleGroup.Flatten
            // yields. Empty names are skipped and duplicates removed. Example: rules on "subject",
            // "body" and "subject", with default fields ["body", "from"], highlight "subject",
            // "body" and "from".
            var allRules = new List<Rule>();
            var searchableFields = RuleGroup.Flatten().ToList();
            searchableFields.ForEach(x => { if (x.Rules != null && x.Rules.Count > 0) allRules.AddRange(x.Rules); });

            List<string> FieldsUsedForSearch = allRules.Select(x => x.FieldToHighlight).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();

            // NumberOfFragments = 0 returns each highlighted field whole, with matches wrapped in
            // <mark> tags, instead of cutting it into snippets. ForceSource makes the highlighter
            // read the text from _source.
            var highlighingConfig = new Highlight
            {
                Fragmenter = HighlighterFragmenter.Span,
                NumberOfFragments = 0,
                Fields = new Dictionary<Field, IHighlightField>(),
                PreTags = new[] { "<mark>" },
                PostTags = new[] { "</mark>" }
            };

            FieldsUsedForSearch.ForEach(f => highlighingConfig.Fields.Add(f, new HighlightField { ForceSource = true }));
            var DefaultFields = GetDefaultHighlightFields();
            if (DefaultFields != null && DefaultFields.Count > 0)
            {
                foreach (var field in DefaultFields)
                {
                    // Skipping fields already added matters because Dictionary.Add throws
                    // ArgumentException on a duplicate key.
                    if (!FieldsUsedForSearch.Contains(field))
                    {
                        highlighingConfig.Fields.Add(field, new HighlightField { ForceSource = true });
                    }
                }
            }
            return highlighingConfig;
        }

        /// <summary>
        /// Runs a size-0 search through the alias, so no hits are returned, only the single
        /// aggregation described by RuleGroup.Aggregation. The raw buckets or values are then
        /// flattened into AggregationResponse items. A missing physical index throws
        /// IndexerException.
        /// </summary>
        public virtual List<AggregationResponse> Aggregate(RuleGroup RuleGroup)
        {
            var client = GetElasticClient();
            if (!client.Indices.Exists(_indexName).Exists)
                throw new IndexerException("Index " + _indexName + " does not exist", new Error(ErrorCode.IndexNotFound));

            var sr = new SearchRequest<T>(Indices.Index(_alias))
            {
                Size = 0
            };
            IQueryBuilder queryBuilder = new QueryBuilder();

            DefaultSearchFields defaultSearchFields = GetDefaultFieldsForSearch();
            if (defaultSearchFields != null)
                queryBuilder = queryBuilder.SetDefaultSearchFields(defaultSearchFields);

            var query = queryBuilder.SetFilter(RuleGroup).Build();

            sr.Query = query;
            var AggregationName = RuleGroup.Aggregation.Name;
            sr.Aggregations = GetAggregation<T>(AggregationName, RuleGroup.Aggregation.AggregationType, RuleGroup.Aggregation.AggregationFilters.ToList());

            var results = client.Search<T>(sr);

            List<AggregationResponse> aggregationResponse = GetAggregationResponse<T>(AggregationName, results, RuleGroup.Aggregation.AggregationType);

            return aggregationResponse;
        }

        /// <summary>
        /// Turns the aggregation type and filters into a NEST aggregation. ValueCount, Sum, Terms
        /// and DateHistogram use only the first filter's field, so they need at least one filter:
        /// with an empty list, FirstOrDefault gives null and reading .Field throws. Filters and
        /// SignificantText use every filter.
        /// </summary>
        private AggregationDictionary GetAggregation<T2>(string AggregationName, AggregationType AggregationType, List<AggregationFilter> filters) where T2 : class
        {
            switch (AggregationType)
            {
                case AggregationType.ValueCount:
                    var vca = new ValueCountAggregation(AggregationName, Infer.Field(filters.FirstOrDefault().Field));
                    return vca;

                // Each filter becomes a named bucket counting documents whose field matches its
                // value. Example: filters named "pdf" (field "ext", value "pdf") and "doc" (field
                // "ext", value "doc") give two bucket counts.
                case AggregationType.Filters:
                    var filterAgg = new FiltersAggregation(AggregationName);
                    var queryFilters = new NamedFiltersContainer();
                    foreach (var filter in filters)
                        queryFilters.Add(filter.FilterName, Query<T2>.Match(p => p.Field(Infer.Field(filter.Field)).Query(filter.Value)));

                    filterAgg.Filters = queryFilters;
                    return filterAgg;

                case AggregationType.Sum:
                    var sumAgg = new SumAggregation(AggregationName, Infer.Field(filters.FirstOrDefault().Field));
                    return sumAgg;

                case AggregationType.Terms:
                    // The Terms size of 100000 caps how many distinct values come back as buckets.
                    var ca = new TermsAggregation(AggregationName) { Field = filters.FirstOrDefault().Field, Size = 100000 };
                    return ca;

                case AggregationType.DateHistogram:
                    // Buckets are calendar months, so their lengths follow the calendar rather
                    // than a fixed number of days.
                    var dha = new DateHistogramAggregation(AggregationName)
                    {
                        Field = filters.FirstOrDefault().Field,
                        CalendarInterval = DateInterval.Month
                    };
                    return dha;

                // Creates one significant-text aggregation per filter, keyed by the filter's name
                // rather than AggregationName. The background filter limits the comparison set to
                // this case's documents. Each aggregation returns up to 50 terms scored by
                // percentage and keeps terms that occur in at least one document.
                case AggregationType.SignificantText:
                    var stref = new AggregationDictionary();
                    foreach (var filter in filters)
                    {
                        var stagg = new SignificantTextAggregation(filter.FilterName)
                        {
                            MinimumDocumentCount = 1,
                            Field = filter.Field,
                            FilterDuplicateText = false,
                            Size = 50,
                            PercentageScore = new PercentageScoreHeuristic(),
                            BackgroundFilter = new TermQuery { Field = "caseID", Value = _caseID }
                        };
                        stref.Add(filter.FilterName, stagg);
                    }
                    return stref;
                // Any other type yields an empty aggregation dictionary, and
                // GetAggregationResponse then returns an empty list.
                default:
                    return new AggregationDictionary();
            }
        }

        /// <summary>
        /// Reads the aggregation back by the same name and type that GetAggregation used. Each
        /// bucket or metric becomes an AggregationResponse whose Value is the count or metric as a
        /// string and whose Name, where set, is the bucket key.
        /// </summary>
        private List<AggregationResponse> GetAggregationResponse<T2>(string AggregationName, ISearchResponse<T2> SearchResponse, AggregationType AggregationType) where T2 : class
        {
            List<AggregationResponse> aggregationResponses = new List<AggregationResponse>();
            switch (AggregationType)
            {
                case AggregationType.ValueCount:
                    {
                        // The value count is nullable, so ToString gives an empty string when the
                        // count is null.
                        var ag = SearchResponse.Aggregations.ValueCount(AggregationName);
                        aggregationResponses.Add(new AggregationResponse(AggregationName) { Value = ag.Value.ToString() });
                        break;
                    }
                case AggregationType.Filters:
                    {
                        // One response is added per named filter bucket, with Name taken from the
                        // bucket key and Value from its document count.
                        var ag = SearchResponse.Aggregations.Filters(AggregationName);
                        foreach (var key in ag.Keys)
                        {
                            var data = ag.NamedBucket(key);
                            aggregationResponses.Add(new AggregationResponse(key) { Value = data.DocCount.ToString() });
                        }

                        break;
                    }
                case AggregationType.Sum:
                    {
                        var ag = SearchResponse.Aggregations.Sum(AggregationName);
                        // The sum is passed to Helper.ConvertBytesToUnit, so Value holds that
                        // helper's formatted text rather than the raw number. A null sum throws
                        // when .Value is read.
                        var AggregationValue = Helper.ConvertBytesToUnit(ag.Value.Value);
                        aggregationResponses.Add(new AggregationResponse(AggregationName) { Value = AggregationValue });
                        break;
                    }
                case AggregationType.Terms:
                    {
                        var ag = SearchResponse.Aggregations.Terms(AggregationName);
                        foreach (var item in ag.Buckets)
                        {
                            aggregationResponses.Add(new AggregationResponse(AggregationName) { Value = item.DocCount.ToString(), Name = item.Key });
                        }
                        break;
                    }
                case AggregationType.DateHistogram:
                    {
                        var ag = SearchResponse.Aggregations.DateHistogram(AggregationName);
                        foreach (var item in ag.Buckets)
                        {
                            // The date text comes from DateTime.ToString(), so its format follows
                            // the current culture.
                            aggregationResponses.Add(new AggregationResponse(AggregationName) { Value = item.DocCount.ToString(), Name = item.Date.ToString() });
                        }
                        break;
                    }
                case AggregationType.SignificantText:
                    {
                        // Significant-text aggregations were keyed by filter name, so all bucket
                        // aggregates in the response are scanned instead of looking up
                        // AggregationName.
                        var ag = SearchResponse.Aggregations;
                        foreach (BucketAggregate agg in ag.Values.OfType<BucketAggregate>())
                        {
                            foreach (SignificantTermsBucket<object> item in agg.Items.OfType<SignificantTermsBucket<object>>())
                            {
                                aggregationResponses.Add(new AggregationResponse(AggregationName) { Value = item.DocCount.ToString(), Name = item.Key.ToString() });
                            }
                        }

                        // The same term can come from several fields, so rows are grouped by term
                        // and their document counts summed, then sorted in descending order, and
                        // the top 50 are kept. Example: "invoice" with 3 in "subject" and 5 in
                        // "body" becomes a single row with Value "8".
                        aggregationResponses = aggregationResponses.GroupBy(p => p.Name).Select(g => new AggregationResponse(AggregationName) { Name = g.Key, Value = g.Sum(x => long.Parse(x.Value)).ToString() }).OrderByDescending(x => long.Parse(x.Value)).Take(50).ToList();
                        break;
                    }
            }


            return aggregationResponses;
        }

        /// <summary>
        /// The delete query is built from the RuleGroup alone, without the subclass's default
        /// search fields. It targets the alias, so only documents of this case can match.
        /// </summary>
        private IDeleteByQueryRequest GetDeleteByQueryRequest(RuleGroup RuleGroup)
        {
            IDeleteByQueryRequest pdqr = new DeleteByQueryRequest(Indices.Index(_alias));
            pdqr.Query = new QueryBuilder().SetFilter(RuleGroup).Build();
            return pdqr;
        }
    }
}
