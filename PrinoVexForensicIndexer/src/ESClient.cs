using Nest;

namespace PrinoVex.Forensic.Indexer
{
    /// <summary>
    /// ElasticSearch Client
    /// </summary>
    public sealed class ESClient
    {
        /// <summary>
        /// Lock for locking single entry
        /// </summary>
        private static readonly object EntryLock = new object();
        /// <summary>
        /// The private constructor blocks instances, so the only way to get a client is through
        /// GetClient.
        /// </summary>
        private ESClient() { }

        /// <summary>
        /// Client to perform all the operations
        /// </summary>
        private static ElasticClient ElasticClient { get; set; }

        /// <summary>
        /// To get the client per the connection setting with thread safe
        /// </summary>
        /// <param name="connectionSettings">ES ConnectionSettings object</param>
        /// <returns>ElasticClient object</returns>
        public static ElasticClient GetClient(ConnectionSettings connectionSettings)
        {
            // Holding the lock over both the check and the creation means concurrent first calls
            // still build only one client.
            lock (EntryLock)
            {
                if (ElasticClient == null)
                {
                    // Only the first call's settings are used. Later calls get the same client,
                    // even with different settings.
                    ElasticClient = new ElasticClient(connectionSettings);
                }
                return ElasticClient;
            }
        }
    }
}
