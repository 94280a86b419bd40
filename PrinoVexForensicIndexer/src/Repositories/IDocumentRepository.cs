/*
 * Extends the base repository contract with GetEntities, which returns distinct string values of a
 * named field, selected using two rule groups.
 */
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Common;
using RuleGroup = PrinoVex.Forensic.Common.RuleGroup;
using System.Collections.Generic;
using PrinoVex.Forensic.Indexer.Paging;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public interface IDocumentRepository<T> : IBaseRepository<T> where T : BaseItem
    {
        List<string> GetEntities(string DistinctField, RuleGroup ActiveSearchRuleGroup, RuleGroup EntityTypeFilter);
    }
}
