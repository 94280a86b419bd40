using Microsoft.AspNetCore.Mvc;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    /// <summary>
    /// The projects controller: its endpoints are not in this source. What the other controllers
    /// name of it is here: the logger category they write under, and the event bus on which live
    /// processing hands resources to the execution handler (the bus that handler listens on).
    /// </summary>
    public class ProjectsController : ControllerBase
    {
        public const string EventBusName = "processresourceeventbus";
    }
}
