using Newtonsoft.Json;

namespace PrinoVex.Forensic.Common.IndexerParams
{
    /// <summary>
    /// Request body for creating an index, combining a name with the tokenizer and analyzer to use.
    /// </summary>
    public class CreateIndexRequest
    {
        public string indexName { get; set; }
        public Tokenizer tokenizer { get; set; }
        public LanguageAnalyzer analyzer { get; set; }

        /// <summary>
        /// Language of the analyzers of the calendar (PST) index.
        /// </summary>
        public LanguageAnalyzer PSTIndexanalyzers { get; set; }

        /// <summary>
        /// Tokenizer of the calendar (PST) index, which its filters are set up for.
        /// </summary>
        public Tokenizer PSTIndexTokenizers { get; set; }
    }   
}
