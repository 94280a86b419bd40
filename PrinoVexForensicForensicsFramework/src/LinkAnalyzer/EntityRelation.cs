using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer
{
    // EntityRelation class will store the relation between two entities (source and destination), with the count
    public class EntityRelation
    {
        public EntityMetadataItem SourceEntity { get; set; }
        public EntityMetadataItem DestinationEntity { get; set; }
        /// <summary>
        /// Count is the number of repository items matching the pair's rule and any applied search
        /// criteria.
        /// </summary>
        public int Count { get; set; }
    }
}
