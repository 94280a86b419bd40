/*
 * Builds the Elasticsearch index definition for calendar items through NEST, overriding the base
 * repository's descriptor hook. The settings half declares an edge n-gram tokenizer, an edge
 * n-gram token filter, an HTML-stripping char filter and five custom analyzers built from them.
 * The mappings half auto-maps CalendarItem and then replaces chosen text properties so each gets
 * prefix-matching and whole-value subfields. Every analyzer named in the mappings is declared in
 * the settings, and both go in the same descriptor.
 */
using Nest;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public partial class CalendarRepository : DocumentRepository<CalendarItem> ,ICalendarRepository 
    {
        /// <summary>
        /// Takes the descriptor supplied by the base class, adds analysis settings and the
        /// CalendarItem mapping, and returns it; calling Properties after AutoMap lets the explicit
        /// text mappings replace the inferred ones for those properties only.
        /// </summary>
        public override CreateIndexDescriptor CreateIndexDescriptor(CreateIndexDescriptor descriptor)
        {
            var d = descriptor                    
                .Settings(s => s
                    .Analysis(a => a
                        .Tokenizers(t => t
                            .EdgeNGram("my_edge_ngram_tokenizer", ed => ed
                                .MinGram(3)
                                .MaxGram(20)
                                .TokenChars(TokenChar.Letter, TokenChar.Digit)
                            )
                        )
                        .Analyzers(analyzer => analyzer
                            .Custom("edge_ngrammed", ca => ca
                                .Tokenizer("my_edge_ngram_tokenizer")
                                .Filters("lowercase","edge_ngram")
                                .CharFilters("html_strip")
                            )
                            .Custom("edge_ngrammed_search", ca => ca
                                .Tokenizer("whitespace")
                                .Filters("lowercase")
                                .CharFilters("html_strip")
                            )
                            .Custom("edge_ngrammed_recipients", ca => ca
                                .Tokenizer("keyword")
                                .Filters("lowercase", "edge_ngram")
                                .CharFilters("html_strip")
                            )
                            .Custom("edge_ngrammed_search_recipients", ca => ca
                                .Tokenizer("keyword")
                                .Filters("lowercase")
                                .CharFilters("html_strip")
                            )
                            .Custom("not_analyzed",ca=>ca.
                                Tokenizer("keyword")
                                .Filters("lowercase")
                                .CharFilters("html_strip")
                                )
                        )
                        .TokenFilters(tf=>tf.EdgeNGram("edge_ngram",en=>en.MinGram(3).MaxGram(50).PreserveOriginal()))
                        .CharFilters(cfs=>cfs.HtmlStrip("html_strip"))
                    ))
                .Mappings(m=>m.Map<CalendarItem>(ms => 
                        ms.AutoMap().Properties(p=>p
                        .Text(t=>t.Name(n => n.AllBodyContent).Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search").Fields(f => f
                            .Text(ts => ts.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                            .Text(ts=>ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t => t.Name(n => n.SenderEmailAddress).Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").Fields(f => f
                            .Text(ts => ts.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients"))
                            .Text(ts => ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                            .Text(t => t.Name(n => n.CC).Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").Fields(f => f
                            .Text(ts => ts.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients"))
                            .Text(ts => ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t => t.Name(n => n.BCC).Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients").Fields(f => f
                            .Text(ts => ts.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients"))
                            .Text(ts => ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t => t.Name(n => n.FolderPath).Fields(f => f
                            .Text(ts => ts.Name("not_analyzed").Analyzer("not_analyzed"))))
                        .Text(t => t.Name(n => n.ReceivedByName).Fields(f => f
                            .Text(ts => ts.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                            .Text(ts => ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t => t.Name(n => n.SenderName).Fields(f => f
                            .Text(ts => ts.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                            .Text(ts => ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t=>t.Name(n=>n.ReceivedOnBehalfOfName).Fields(f=>f
                            .Text(ts=>ts.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                            .Text(ts=>ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t=>t.Name(n=>n.SentOnBehalfOfName).Fields(f=>f
                            .Text(ts=>ts.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                            .Text(ts=>ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t=>t.Name(n=>n.SentOnBehalfOfEmailAddress).Fields(f=>f
                            .Text(ts=>ts.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients"))
                            .Text(ts=>ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        .Text(t=>t.Name(n=>n.EndTimeZone).Fields(f=>f
                            .Text(ts=>ts.Name("not_analyzed").Analyzer("not_analyzed"))
                            ))
                        ))
                );
            // Returns the descriptor with the settings and mappings attached. Because the mappings
            // refer to analyzers by name, renaming an analyzer in the settings without also
            // renaming it in the mappings would make Elasticsearch reject the index creation.
            return d;
        }
    }
}
