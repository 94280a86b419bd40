using System;
using Nest;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.Indexer.CharFilters
{
    /// <summary>
    /// The char filters that CalendarItemAnalyzer names: bodies may hold HTML, which is stripped
    /// before tokenizing.
    /// </summary>
    public class CalendarItemCharFilter
    {
        public Func<CharFiltersDescriptor, IPromise<ICharFilters>> SetCharFilters(Tokenizer Tokenizer)
        {
            return filter => filter.HtmlStrip("html_strip");
        }
    }
}
