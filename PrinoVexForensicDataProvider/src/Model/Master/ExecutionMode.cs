/*
 * Whether execution is finite or infinite; Finite is zero, the default.
 */
namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    public enum ExecutionMode
    {
        Finite,
        Infinite
    }
}
