/*
 * Base repository for indexer items that builds its Elasticsearch client from the supplied
 * settings; the constructor keeps those settings and hands the index name and case ID to
 * BaseRepository.
 */
using Nest;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common.IndexerParams;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public class IndexerBaseRepository<T> : BaseRepository<T> where T : BaseItem
    {
        /// <summary>
        /// GetElasticClient reads the server address from these settings each time a client is
        /// requested.
        /// </summary>
        protected InitializeSettings _initializeSettings { get; private set; }

        public IndexerBaseRepository(InitializeSettings initializeSettings, long CaseID, string indexName) : base(indexName, CaseID)
        {
            _initializeSettings = initializeSettings;

        }

        /// <summary>
        /// To get ES Client
        /// </summary>
        /// <returns>Elastic Client</returns>
        public override ElasticClient GetElasticClient()
        {
            // Requests that name no index fall back to Constants.defaultIndex, and the Ignore
            // calls leave the listed MailItem and AttachmentItem properties out of serialized
            // documents.
            var settings = new ConnectionSettings(_initializeSettings.uri)
                            .DefaultIndex(Constants.defaultIndex)
                            .DefaultMappingFor<MailItem>(x => x.Ignore(p => p.m_objMailID).Ignore(p => p.MailFrom))
                            .DefaultMappingFor<AttachmentItem>(x => x.Ignore(p => p.EmbeddedMessage))
                            ;
            return ESClient.GetClient(settings);
        }
    }
}
