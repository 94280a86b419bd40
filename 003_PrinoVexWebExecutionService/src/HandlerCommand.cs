using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.ExecutionService
{
    /// <summary>
    /// One command on the HandlerCommandQueue.
    /// </summary>
    public class HandlerCommand
    {
        public Commands Command { get; set; }
        public HandlerCommandParams Parameters { get; set; }
    }

    /// <summary>
    /// What a standard job runs on: the project, the job and the kind of resource, and who started
    /// it.
    /// </summary>
    public class HandlerCommandParams
    {
        public Project Project { get; set; }
        public StandardJobName StandardJobName { get; set; }
        public ResourceName ResourceName { get; set; }
        public HandlerContext Context { get; set; }
    }
}
