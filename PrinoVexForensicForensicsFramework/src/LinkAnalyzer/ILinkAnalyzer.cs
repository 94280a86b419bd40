/*
 * Declares an analyzer for one item type, constrained to BaseItem subclasses, that extracts entity
 * metadata from an item and builds entity links from participants under search criteria.
 */
using System.Collections.Generic;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer
{
    using Common;
    using IndexerItems;

    public interface ILinkAnalyzer<T> where T : BaseItem
    {
        List<EntityMetadataItem> ExtractEntities(T Item);
        EntityLinks GenerateEntityLinks(List<EntityMetadataItem> Participants, RuleGroup AppliedSearchCriteria);
    }
}
