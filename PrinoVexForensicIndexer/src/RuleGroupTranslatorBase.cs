/*
 * Base for translators that turn a RuleGroup into a result of reference type T.
 */
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.Indexer
{
    public abstract class RuleGroupTranslatorBase<T> where T : class
    {
        protected RuleGroupTranslatorBase()
        { }

        public abstract T Translate(RuleGroup RuleGroup);
    }
}
