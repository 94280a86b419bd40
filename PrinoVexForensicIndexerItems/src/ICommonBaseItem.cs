/*
 * Adds to the base item its folder placement, tag numbers, bookmark and privilege flags, and a map
 * from strings to string lists for highlights. It also adds analysis eligibility and the extracted
 * entity metadata.
 */
using System.Collections.Generic;
using Nest;

namespace PrinoVex.Forensic.IndexerItems
{
    public interface ICommonBaseItem : IBaseItem
    {
        string FolderPath { get; set; }
        string FolderID { get; set; }
        List<long> Tags { get; set; }
        bool IsBookmark { get; set; }
        bool IsMarkAsPrivilage { get; set; }
        Dictionary<string, List<string>> Highlights { get; set; }
        AnalysisEligibility AnalysisEligibility { get; set; }
        List<EntityMetadataItem> Entities { get; set; }
    }
}
