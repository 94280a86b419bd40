using System;
using Nest;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.Indexer.Filters
{
    /// <summary>
    /// The token filters that CalendarItemAnalyzer names. Prefixes run from 3 to 50 characters and
    /// the whole token is kept too, so longer words still match whole. The stop words and the
    /// stemmer are English ones; "_english_" is Elasticsearch's predefined list.
    /// </summary>
    public class CalendarItemTokenFilter
    {
        public Func<TokenFiltersDescriptor, IPromise<ITokenFilters>> SetTokenFilters(Tokenizer Tokenizer)
        {
            return filter => filter
                .EdgeNGram("edge_ngram", en => en.MinGram(3).MaxGram(50).PreserveOriginal())
                .Stop("calendar_stopwords", st => st.StopWords(new StopWords("_english_")))
                .Stemmer("calendar_stemmer", sm => sm.Language("english"));
        }
    }
}
