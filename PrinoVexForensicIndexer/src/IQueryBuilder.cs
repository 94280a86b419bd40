/*
 * Fluent contract: set a rule-group filter and default search fields, then Build the Nest query.
 */
using Nest;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.Indexer
{
    public interface IQueryBuilder
    {
        QueryContainer Build();
        IQueryBuilder SetFilter(RuleGroup RuleGroup);
        IQueryBuilder SetDefaultSearchFields(DefaultSearchFields Fields);
    }
}
