/*
 * Ways to join search filters; None is 0, so an unset conjunction reads as None.
 */
namespace PrinoVex.Forensic.Common
{
    public enum Conjuntion
    {
        None,
        And,
        Or,
        Not
    }
}
