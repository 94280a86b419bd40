/*
 * Starts live processing for batches of users and reports their status, always working against the
 * repository's default project. The start endpoint first requires both platform checks of that
 * project to pass and builds one source facade and one destination facade for the whole request.
 * Each user ID then goes through lookup, validation and a write-back of its execution flag. Users
 * that pass validation get a message on the event bus. Before the first such message in a request,
 * a StartExecution standard job is created. The status endpoint only reads each user's overall
 * status.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model.Master;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;


using System.Threading;
using Newtonsoft.Json;

using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.MicrosoftExchange;

using PrinoVex.Web.ExecutionService.Controllers;
using System.Linq.Expressions;
using DateTime = System.DateTime;
using Array = System.Array;
using DateTimeOffset = System.DateTimeOffset;

using PrinoVex.Web.ExecutionService.Utility;

using PrinoVex.Web.ProviderFacade;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public partial class LiveProcessingController : ControllerBase
    {
        private readonly IRepository _repository;
        /// <summary>
        /// Typed with ProjectsController as category and passed to ResourceUtil.ValidateUser for
        /// each user validated here.
        /// </summary>
        private readonly ILogger<ProjectsController> _logger;

        /// <summary>
        /// Static, so one lock is shared by every instance and request; it serialises job creation
        /// and publishing across concurrent calls.
        /// </summary>
        private static object _lockObj = new object();
        private static object _lockObj1 = new object();

        /// <summary>
        /// Static log4net logger that LogMessage writes to.
        /// </summary>
        private static readonly log4net.ILog ExSevLog = Helper.GetLogger(Helper.ExcecutionServiceLog, "LiveProcessingController.cs");
        private static readonly log4net.ILog UmLog = Helper.GetLogger(Helper.UserManagerLog, "LiveProcessingController.cs");
        /// <summary>
        /// Injected controller, used only to queue the StartExecution standard job.
        /// </summary>
        private readonly StandardJobsController _StandardJobsController;

        public LiveProcessingController(IRepository repository, ILogger<ProjectsController> logger
            , StandardJobsController StandardJobsControllerObj)
        {
            _repository = repository;
            _logger = logger;

            _StandardJobsController = StandardJobsControllerObj;
        }

        [HttpPost("startexecution")]
        public IActionResult AddResourceForProcessing(List<string> ResourceIDList)
        {
            // Local to one request, so the start job is created at most once per request. Two
            // concurrent requests with valid users each create their own job.
            bool IsInitiatedSchedulerService = false;
            // Checked before any lookup: 10 IDs are accepted, 11 get BadRequest and nothing is
            // changed.
            if (ResourceIDList.Count > 10)
                return BadRequest("maximum batch size exceded for this request ! maximum 10 are allowed !");

            var OperationStatus = new List<object>();

            // Fetched by ProjectsController's bus name, while messages below are published under
            // this controller's EventBusName.
            EventBus eventbus = EventBus.GetInstance(ProjectsController.EventBusName);

            var Project = _repository.MasterRepo.ProjectRepo.GetDefaultProject();
            bool ValidationRequiredSrc =
                ProjectUtil.IsPlatformValidationDone(Project, true);
            bool ValidationRequiredDst =
                ProjectUtil.IsPlatformValidationDone(Project, false);

            // If either check returns false, the request ends here with Ok and a flag holding that
            // false value, and no user is read or changed. The source check comes first.
            if (!ValidationRequiredSrc)
                return Ok(new
                {
                    PlatformValidationNeeded = ValidationRequiredSrc
                });
            if (!ValidationRequiredDst)
                return Ok(new
                {
                    PlatformValidationNeeded = ValidationRequiredDst
                });
            bool WriteDestniationProvider = false;

            // These three modes open the destination for writing during validation; the flag is
            // passed inverted into the context.
            if (Project.ProjectMode == ProjectMode.MigrationAssessment
                || Project.ProjectMode == ProjectMode.Migration
                || Project.ProjectMode == ProjectMode.DLPAssessment)
            {
                WriteDestniationProvider = true;
            }

            LicenseHelper licenseHelper = new LicenseHelper();
            // Sets the application token from the project before any provider facade is built.
            licenseHelper.SetAppToken(Project);

            // Built once and reused by every user in the batch, not once per user.
            PrinoVex.Web.ProviderFacade.IProviderFacade sourceProviderFacade = ProviderFacadesUtil.
             GetInitializedProviderFacade(Project.GetDefaultSourceAuthConfig(), Project.SourceType);

            PrinoVex.Web.ProviderFacade.IProviderFacade destinationProviderFacade = ProviderFacadesUtil.
            GetInitializedProviderFacade(Project.GetDefaultDestinationAuthConfig(), Project.DestinationType);

            foreach (var resourceId in ResourceIDList)
            {
                // Resources are matched by source ID; an unknown ID only adds a "No Matching
                // ResourceID Found" entry and the loop goes on.
                var user = _repository.MasterRepo.UserRepo.GetBySourceID(resourceId);
                if (user != null)
                {
                    // Already marked users are skipped only while their status value sorts below
                    // Stopped. This relies on the numeric order of ExecutionStatus, so a user at
                    // Stopped or later can be validated and marked again.
                    if (user.MarkedForExecution && (int)user.OverallStatus < (int)ExecutionStatus.Stopped)
                    {
                        OperationStatus.Add(new
                        {
                            ResourceID = resourceId,
                            Status = "Resource already marked for execution"
                        });
                    }
                    else
                    {
                        // The destination provider is opened for writing only in the migration and
                        // assessment modes checked above; in the other modes the destination
                        // address is the source address.
                        var user_validation_context = new ResourceValidateContext<PrinoVex.Web.DataProvider.Model.Master.User, UserItem>(user, Project,
                            _repository, null, !WriteDestniationProvider);
                        // Attached after construction, so ValidateUser sees the shared facades.
                        user_validation_context.SourceFacade = sourceProviderFacade;
                        user_validation_context.DestinationFacade = destinationProviderFacade;

                        // check again now here in case user fails validation                
                        ResourceUtil.ValidateUser(user_validation_context, _logger);

                        // Do not FORCE Start the User if user failed validation                                                
                        bool markedForExecute = user.ResourceValidationStatus == ResourceValidationStatus.Successfull;
                        // A user that fails validation is written back with the flag cleared, so a
                        // failed check never leaves an earlier mark in place. Its activation is
                        // cleared too: the licence gate of the execution handler activates it (or
                        // marks it failed) when it is processed.
                        user.MarkedForExecution = markedForExecute;
                        user.ActivationState = ActivationStatus.None;

                        // The user is saved before any job or message is sent for it, whether it
                        // passed or failed.
                        _repository.MasterRepo.UserRepo.Update(user);

                        if (markedForExecute)
                        {
                            lock (_lockObj)
                            {
                                if (!IsInitiatedSchedulerService)
                                {
                                    // Targets Everyone with an empty argument. The 1.5 s sleep
                                    // that follows runs while the static lock is held, so other
                                    // requests wait as well.
                                    _StandardJobsController.CreateStandardJob(StandardJobName.StartExecution, ResourceName.Everyone, string.Empty);
                                    Thread.Sleep(1500);

                                    IsInitiatedSchedulerService = true;
                                }

                                // The body is JSON such as {"ProjectName":"P1","ResourceID":"u1"},
                                // sent with the LiveProcessing routing key.
                                var info = new { ProjectName = Project.Name, ResourceID = resourceId };
                                eventbus.Publish
                                    (LiveProcessingController.EventBusName,
                                    JsonConvert.SerializeObject(info),
                                    RabbitMQRoutingKeyName.LiveProcessing
                                    );
                            }
                        }

                        // Failed users still get an entry, so every input ID, duplicates included,
                        // yields one status in input order.
                        OperationStatus.Add(new
                        {
                            ResourceID = resourceId,
                            Status = markedForExecute ? "Resource marked for execution" : "Resource validation Failed"
                        });
                    }
                }
                else
                {
                    OperationStatus.Add(new
                    {
                        ResourceID = resourceId,
                        Status = "No Matching ResourceID Found"
                    });
                }
            }
            return Ok(new { IdentifiedResourceId = OperationStatus });
        }

        /// <summary>
        /// No batch limit and no platform checks apply here; each status is the enum name of
        /// OverallStatus, or the not-found text.
        /// </summary>
        [HttpPost("getexecutionstatus")]
        public IActionResult GetResourceForProcessingStatus(List<string> ResourceIDList)
        {
            var OperationStatus = new List<object>();
            foreach (var resourceId in ResourceIDList)
            {
                var user = _repository.MasterRepo.UserRepo.GetBySourceID(resourceId);
                if (user != null)
                {
                    OperationStatus.Add(new
                    {
                        ResourceID = resourceId,
                        Status = user.OverallStatus.ToString()
                    });
                }
                else
                {
                    OperationStatus.Add(new
                    {
                        ResourceID = resourceId,
                        Status = "No Matching ResourceID Found"
                    });
                }
            }
            return Ok(new { IdentifiedResourceId = OperationStatus });
        }


        /// <summary>
        /// Sends an error entry with the exception to ExSevLog when isError is true, otherwise an
        /// info entry; the exception is ignored for info.
        /// </summary>
        private void LogMessage(Exception Ex, LogInformation LogInformation, bool isError)
        {
            if (isError)
                LogInformation.WriteErrorLog(Ex, ExSevLog);
            else
                LogInformation.WriteInfoLog(ExSevLog);
        }
    }
}
