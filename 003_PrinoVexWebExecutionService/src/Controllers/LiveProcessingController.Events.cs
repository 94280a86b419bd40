namespace PrinoVex.Web.ExecutionService.Controllers
{
    public partial class LiveProcessingController
    {
        /// <summary>
        /// The name of the event that hands one resource to live processing, published on the bus
        /// named by ProjectsController.EventBusName.
        /// </summary>
        public const string EventBusName = "processresource";
    }
}
