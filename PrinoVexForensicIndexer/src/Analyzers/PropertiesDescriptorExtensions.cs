using Nest;

namespace PrinoVex.Forensic.Indexer.Analyzers
{
    public static class PropertiesDescriptorExtensions
    {
        /// <summary>
        /// Adds the "stemmed" sub-field that stem searches and highlights read as
        /// "&lt;field&gt;.stemmed".
        /// </summary>
        public static IPromise<IProperties> Stemmed<T>(this PropertiesDescriptor<T> Properties) where T : class
        {
            return Properties.Text(t => t.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"));
        }
    }
}
