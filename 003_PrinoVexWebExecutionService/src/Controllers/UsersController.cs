/*
 * Exposes HTTP endpoints over the user records in the master repository. They cover paged listing,
 * CSV export, read, create, replace, delete and JSON Patch, plus bulk actions that mark users for
 * execution, set destination passwords, report validation status and reset a user's local data.
 * Every action reaches users through MasterRepo.UserRepo, and counting, marking and status reports
 * go to ResourceUtil with User as the type argument. Validation loads the default project, builds
 * provider facades for its source and destination sides, and folds the returned metadata into the
 * user before saving. Most actions catch any exception, log it and return 400 with no body.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Services;
using System.IO;
using System.Net;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.ExecutionService.Model;
using ErrorCode = PrinoVex.Web.ExecutionService.Model.ErrorCode;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.Common;
using PrinoVex.Web.ExecutionService.Utility;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    /// <summary>
    /// Authorize on the class applies to every action, and the route resolves to api/users from the
    /// class name.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class UsersController : ControllerBase
    {
        private readonly IRepository _repository;
        private readonly ILogger<ProjectsController> _logger;
        /// <summary>
        /// Used only by the CSV export, which passes it on to CSVUtil.
        /// </summary>
        private readonly ICSVService _CsvService;
        public UsersController(IRepository repository, ILogger<ProjectsController> logger, ICSVService CsvService)
        {
            _repository = repository;
            _logger = logger;
            _CsvService = CsvService;
        }

        [HttpGet]
        public IActionResult GetAllUsers([FromQuery] PagingParams PagingParams, [FromQuery] FilterParams FilterParams)
        {
            try
            {
                // Defaults the sort column to ID, so the repository always receives a non-empty
                // sort key.
                if (String.IsNullOrEmpty(FilterParams.SortBy))
                {
                    FilterParams.SortBy = "ID";
                }
                var Users = _repository.MasterRepo.UserRepo.GetAll(PagingParams, FilterParams, null);
                // The count is computed separately with the same filter, so it reports all
                // matching users rather than the size of the returned page.
                return Ok(new
                {
                    Result = Users.Items,
                    Paging = Users.Pages,
                    ResourceCount = ResourceUtil.GetResourceCount<User>(FilterParams, _repository)
                });
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllUsers Failed - " + ex);
                return BadRequest();
            }
        }

        /// <summary>
        /// This GET has no template and shares the route with GetAllUsers. Consumes acts as an
        /// action constraint, so a request whose Content-Type is application/userlist.csv is routed
        /// here instead of to the paged listing.
        /// </summary>
        [Consumes("application/userlist.csv")]
        [Produces("application/csv")]
        [HttpGet]
        public IActionResult GetUserListCSV()
        {
            try
            {
                MemoryStream stream = CSVUtil.GetResourceListCSV<User>(_repository, _CsvService, true);
                // The header is added only when absent, so an existing Content-Disposition is not
                // duplicated.
                if (!Response.Headers.ContainsKey("Content-Disposition"))
                {
                    Response.Headers.Add("Content-Disposition", "attachment; filename=Sample.csv");
                }
                // The name embeds local time formatted by the server's current culture, so its
                // exact form depends on that culture.
                string FileName = "UserList-" + DateTime.Now.ToString() + ".csv";
                return File(stream.ToArray(), "application/octet-stream", FileName);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetUserListCSV Failed: " + ex);
                return BadRequest();
            }
        }

        [HttpGet("{Id}")]
        public IActionResult GetUser([FromRoute] long Id)
        {
            try
            {
                // GetByID yields null for an unknown id, and that case maps to 404.
                var User = _repository.MasterRepo.UserRepo.GetByID(Id);
                if (User == null)
                {
                    return NotFound("Id Not Found");
                }
                return Ok(User);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetUser Failed - " + ex);
                return BadRequest();
            }
        }

        [HttpPost]
        public IActionResult PostUser(User User)
        {
            try
            {
                if (User == null)
                {
                    return BadRequest();
                }
                _repository.MasterRepo.UserRepo.Insert(User);
                // Responds 201 with the same object that was passed to Insert, without a Location
                // header.
                return StatusCode(201, User);
            }
            catch (Exception ex)
            {
                _logger.LogError("PostUser Failed - " + ex);
                return BadRequest();
            }
        }

        [HttpPut("{Id}")]
        public IActionResult UpdateUser([FromRoute] long Id, [FromBody] User updatedUser)
        {
            try
            {
                // The lookup only confirms existence; the loaded entity is discarded and the
                // request body replaces the record.
                var user = _repository.MasterRepo.UserRepo.GetByID(Id);
                if (user == null)
                {
                    return NotFound("Id Not Found");
                }
                // The route id wins over any ID in the body, so PUT api/users/7 with a body
                // carrying ID 9 updates record 7.
                updatedUser.ID = Id;
                _repository.MasterRepo.UserRepo.Update(updatedUser);
                return Ok(updatedUser);
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateUser Failed - " + ex);
                return BadRequest();
            }
        }

        [HttpDelete("{Id}")]
        public IActionResult DeleteUser([FromRoute] long Id)
        {
            try
            {
                var User = _repository.MasterRepo.UserRepo.GetByID(Id);
                if (User == null)
                {
                    return NotFound("Id Not Found");
                }
                _repository.MasterRepo.UserRepo.Delete(User);
                return NoContent();
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteUser Failed - " + ex);
                return BadRequest();
            }
        }

        [HttpPatch("{Id}")]
        public IActionResult PatchUser([FromRoute] long Id, [FromBody] Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<User> patchDoc)
        {
            // Unlike the other actions there is no try/catch here, so exceptions propagate to the
            // framework. Errors are returned as ApiError objects instead of plain strings.
            if (patchDoc == null) { return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.Other) { Message = "No data to update" }); }
            var user = _repository.MasterRepo.UserRepo.GetByID(Id);
            if (user == null) { return NotFound(new ApiError(HttpStatusCode.NotFound, ErrorCode.Other) { Message = "User Not Found" }); }
            // An empty operation list returns the user unchanged without saving.
            if (patchDoc.Operations.Count > 0)
            {
                // Only the first operation gets special handling; any later ones go straight to
                // ApplyTo.
                var path = patchDoc.Operations[0].path;
                var Value = patchDoc.Operations[0].value;
                // The path is normalised by removing leading slashes and upper-casing, so
                // "/destinationEmailId" matches "DESTINATIONEMAILID".
                switch (path.TrimStart('/').ToUpper())
                {
                    case "DESTINATIONEMAILID":
                        {
                            // The incoming value is compared with the stored address before the
                            // patch runs. If they differ, workload options are re-synced against
                            // the default project. The operation stays in the list, so ApplyTo
                            // still writes the new address.
                            if (Value.ToString() != user.DestinationEmailID)
                            {
                                var Project = _repository.MasterRepo.ProjectRepo.GetDefaultProject();
                                PermissionUtil.SyncResourceWorkLoadOptionsWithProjectOptions(user, Project, false, true);
                            }
                            break;
                        }
                    case "OPTIONS":
                        {
                            // Merges the options. The current options are serialised to a JObject,
                            // and each incoming key overwrites an existing key. With current
                            // options holding A, the payload {"A":true} replaces A, while {"Z":1}
                            // rejects the whole request with 400 before anything is saved.
                            var newOptions = JObject.Parse(Value.ToString());
                            var oldOptions = JObject.Parse(JsonConvert.SerializeObject(user.Options));
                            foreach (var prop in newOptions)
                            {
                                if (oldOptions[prop.Key] != null)
                                {
                                    oldOptions[prop.Key] = prop.Value;
                                }
                                else
                                {
                                    return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.Other) { Message = "Unknown Options Property - " + prop.Key + " is Found" });
                                }
                            }
                            // The merged JSON is deserialised back into ResourceOptions, so keys
                            // keep the shapes the type accepts.
                            user.Options = JsonConvert.DeserializeObject<ResourceOptions>(oldOptions.ToString());
                            // The options operation is removed after merging, so ApplyTo does not
                            // then overwrite Options with the raw value.
                            patchDoc.Operations.RemoveAt(0);
                            break;
                        }
                }
                patchDoc.ApplyTo(user);
                _repository.MasterRepo.UserRepo.Update(user);
            }
            return Ok(new
            {
                Result = user,
            });
        }


        [HttpPut("{Id}/userpermissionvalidate")]
        public IActionResult ValidateUser([FromRoute] long Id)
        {
            try
            {
                var user = _repository.MasterRepo.UserRepo.GetByID(Id);
                if (user == null)
                {
                    return NotFound("No User was found for specified User Id - " + Id);
                }
                // The default project supplies the auth configs and provider types used for both
                // sides.
                Project Project = _repository.MasterRepo.ProjectRepo.GetDefaultProject();
                if (Project == null)
                {
                    return NotFound("Project Not Found");
                }
                var SourceFacadeClient = ProviderFacadesUtil.GetInitializedProviderFacade(Project.GetDefaultSourceAuthConfig(), Project.SourceType);
                UserMetaData SourceReport = ProviderFacadesUtil.GetUserMetaData(SourceFacadeClient, user.SourceEmailID, user.SourcePassword, user);
                if (SourceReport == null)
                {
                    return BadRequest("Failed to Get Source User Properties");
                }
                // The source side is synced first, with true, and the destination side second,
                // with false. Each call's result replaces user, so the second sync works on the
                // first one's output.
                user = PermissionUtil.SyncUserExecutionOptionPermissions(user, SourceReport, true);

                var DestinationFacadeClient = ProviderFacadesUtil.GetInitializedProviderFacade(Project.GetDefaultDestinationAuthConfig(), Project.DestinationType);
                UserMetaData DestinationReport = ProviderFacadesUtil.GetUserMetaData(DestinationFacadeClient, user.DestinationEmailID, user.DestinationPassword, user);
                if (DestinationReport == null)
                {
                    return BadRequest("Failed to Get Source User Properties");
                }
                user = PermissionUtil.SyncUserExecutionOptionPermissions(user, DestinationReport, false);

                // Saving happens only after both lookups succeed, so an early return leaves the
                // stored user untouched.
                _repository.MasterRepo.UserRepo.Update(user);

                return Ok(new
                {
                    Result = user,
                });
            }
            catch (Exception ex)
            {
                _logger.LogError("ValidateUser Failed - " + ex);
                return BadRequest();
            }
        }


        [HttpPut("markForExecution")]
        public IActionResult MarkUsersForExecution([FromBody] JObject requestBody, [FromQuery] FilterParams FilterParams)
        {
            // Reads "IsMarked" first and falls back to "markForExecution". If both are missing,
            // the null string makes bool.Parse throw, and a value other than true or false throws
            // a FormatException. Neither is caught here.
            var MarkForExecution = bool.Parse((string)(requestBody["IsMarked"] ?? requestBody["markForExecution"]));
            return Ok(ResourceUtil.SetResourceMarkForExecution<User>(MarkForExecution, FilterParams, _repository));
        }

        [HttpGet("count")]
        public IActionResult GetUsersCount([FromQuery] FilterParams FilterParams)
        {
            return Ok(ResourceUtil.GetResourceCount<User>(FilterParams, _repository));
        }

        [HttpPut("setdefaultpassword")]
        public IActionResult SetDefaultPassword([FromQuery] FilterParams FilterParams, [FromBody] JObject requestBody)
        {
            try
            {
                if (String.IsNullOrEmpty(FilterParams.SortBy))
                {
                    FilterParams.SortBy = "ID";
                }
                // The value is assigned as read; if the key is absent, null is written to each
                // user.
                string Password = (string)requestBody["Password"];
                // Walks matching users one page of size 1 at a time, saving each page before
                // fetching the next. With three matches, pages 1, 2 and 3 are read, HasNextPage is
                // false after page 3, and the response is Count = 3.
                PagingParams PagingParams = new PagingParams() { PageNumber = 1, PageSize = 1 };
                PagedList<User> Users = null;
                int Updated = 0;
                do
                {
                    Users = _repository.MasterRepo.UserRepo.GetAll(PagingParams, FilterParams, null);
                    if (Users?.Items != null)
                    {
                        foreach (User user in Users.Items)
                        {
                            user.DestinationPassword = Password;
                            Updated++;
                        }
                        _repository.MasterRepo.UserRepo.Update(Users.Items);
                    }
                    // Advances before the loop test, which stops once the repository reports no
                    // next page or returns null.
                    PagingParams.PageNumber += 1;
                }
                while (Users != null && Users.Pages.HasNextPage);
                return Ok(new { Count = Updated });
            }
            catch (Exception ex)
            {
                _logger.LogError("SetDefaultPassword Failed - " + ex);
                return BadRequest();
            }
        }

        [HttpGet("validationstatus")]
        public IActionResult GetUserValidationStatus()
        {
            // The status categories come from Constants.UserWorkLoadOptions, and ResourceUtil
            // builds the report for users over them.
            string[] StatusTypes = Constants.UserWorkLoadOptions;
            object StatusReport = ResourceUtil.ExecuteResourceValidationStatus<User>(StatusTypes, _repository);
            return Ok(StatusReport);
        }

        [HttpPut("reset")]
        public IActionResult ClearUserDataByEmailId([FromQuery] string UserEmailID)
        {
            if (String.IsNullOrEmpty(UserEmailID))
            {
                return BadRequest("No UserEmail Id Specified");
            }
            // The email is matched against the source-side identifier, not the destination
            // address.
            User User = _repository.MasterRepo.UserRepo.GetBySourceID(UserEmailID);
            if (User == null)
            {
                return NotFound("User Not Found with Specified Source Id - " + UserEmailID);
            }
            // Refuses to reset while execution is Initiated, Inprogress or Paused.
            if (User.OverallStatus == ExecutionStatus.Initiated || User.OverallStatus == ExecutionStatus.Inprogress || User.OverallStatus == ExecutionStatus.Paused)
            {
                return BadRequest("User Execution in Progress - Cannot Clear Data");
            }
            // Only .db files directly in the user's app-data folder are deleted; other files and
            // subfolders remain, and a missing folder is skipped.
            string path = Helper.GetAppDataDomainUserPath(_repository.DomainName, UserEmailID);
            if (Directory.Exists(path))
            {
                Directory.GetFiles(path, "*.db").ToList().ForEach(f => System.IO.File.Delete(f));
            }
            // Status returns to Pending and the workload summary is reinitialised before the
            // single save.
            User.OverallStatus = ExecutionStatus.Pending;
            var record = new WorkLoadSummaryDetails().InitializeUsersWorkloadSummary();
            User.Summary = record;
            _repository.MasterRepo.UserRepo.Update(User);
            return Ok();
        }
    }
}
