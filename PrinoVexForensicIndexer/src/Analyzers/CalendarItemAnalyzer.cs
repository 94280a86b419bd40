using System;
using System.Linq;
using Nest;
using LanguageAnalyzer = PrinoVex.Forensic.Common.LanguageAnalyzer;

namespace PrinoVex.Forensic.Indexer.Analyzers
{
    /// <summary>
    /// The analyzers that the calendar index mappings name. Documents are split into prefixes
    /// ("edge_ngrammed") while queries stay whole and are only lowercased ("..._search"), so "joh"
    /// finds "john"; the stemmed pair adds stop words and a stemmer, which "none" leaves out.
    /// </summary>
    public class CalendarItemAnalyzer
    {
        public Func<AnalyzersDescriptor, IPromise<IAnalyzers>> SetAnalyzers(LanguageAnalyzer Language)
        {
            var language = Language == LanguageAnalyzer.none ? new string[0] : new[] { "calendar_stopwords", "calendar_stemmer" };
            var stemmed = new[] { "lowercase" }.Concat(language);
            return analyzer => analyzer
                .Custom("default", ca => ca.Tokenizer("standard").Filters("lowercase").CharFilters("html_strip"))
                .Custom("edge_ngrammed", ca => ca.Tokenizer("whitespace").Filters("lowercase", "edge_ngram").CharFilters("html_strip"))
                .Custom("edge_ngrammed_search", ca => ca.Tokenizer("whitespace").Filters("lowercase").CharFilters("html_strip"))
                .Custom("edge_ngrammed_recipients", ca => ca.Tokenizer("keyword").Filters("lowercase", "edge_ngram").CharFilters("html_strip"))
                .Custom("edge_ngrammed_search_recipients", ca => ca.Tokenizer("keyword").Filters("lowercase").CharFilters("html_strip"))
                .Custom("stemmer_edge_ngrammed", ca => ca.Tokenizer("whitespace").Filters(stemmed.Append("edge_ngram")).CharFilters("html_strip"))
                .Custom("stemmer_edge_ngrammed_search", ca => ca.Tokenizer("whitespace").Filters(stemmed).CharFilters("html_strip"))
                .Custom("not_analyzed", ca => ca.Tokenizer("keyword").Filters("lowercase", "trim").CharFilters("html_strip"))
                .Custom("filename_analyzer", ca => ca.Tokenizer("whitespace").Filters("lowercase").CharFilters("html_strip"));
        }
    }
}
