/*
 * Exposes read-only string properties for user email ID, root path and workload.
 */
namespace PrinoVex.Web.FileSystem
{
    public interface IFileSystemBaseProvider
    {
        string ContextUserEmailID { get; }
        string ContextRootPath { get; }
        string Workload { get; }
    }
}
