using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Runs one batch of items of a work load job.
    /// </summary>
    public delegate Error WorkLoadMainProcessing<TResource, TResourceJob>(BatchExecutionContext<TResource, TResourceJob> Context)
        where TResource : Resource
        where TResourceJob : ResourceJob;

    /// <summary>
    /// Reads one item and starts its write; the write runs in the task handed back by reference.
    /// </summary>
    public delegate Error WorkLoadItemProcessing<TResource, TResourceJob>(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteTask)
        where TResource : Resource
        where TResourceJob : ResourceJob;

    /// <summary>
    /// A resource service's folder reader of one workload, e.g. ReadEmailFolder.
    /// </summary>
    public delegate IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery);

    /// <summary>
    /// A resource service's folder writer of one workload, e.g. WriteEmailFolder.
    /// </summary>
    public delegate FolderItem WriteFolder(FolderItem FolderItem);
}
