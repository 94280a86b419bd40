/*
 * Serves team records over an authorized REST API under api/Teams, reading and writing them
 * through the injected repository's team store. Listing, counting, CSV export, execution marking
 * and validation status pass FilterParams or the repository to ResourceUtil and CSVUtil. Lookup,
 * update and patch work on single rows by ID, and update and patch load the row first so a missing
 * ID yields 404 before anything is saved. Actions wrapped in try blocks log the exception and
 * answer with an empty 400.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.ExecutionService.Services;
using PrinoVex.Web.ExecutionService.Utility;
using System;
using System.Net;
using PrinoVex.Web.ExecutionService.Model;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize]
    public class TeamsController : ControllerBase
    {
        private readonly ILogger<ProjectsController> _logger;
        private readonly IRepository _repository;
        private readonly ICSVService _csvService;
        public TeamsController(IRepository repository, ILogger<ProjectsController> logger, ICSVService csvService)
        {
            _repository = repository;
            _logger = logger;
            _csvService = csvService;
        }

        /// <summary>
        /// Shares the plain GET route with GetTeamsList; the Consumes constraint selects this
        /// action only when the request's Content-Type is application/teamlist.csv, and it returns
        /// the CSV stream built by CSVUtil as a file download.
        /// </summary>
        [Produces("application/csv")]
        [Consumes("application/teamlist.csv")]
        [HttpGet]
        public IActionResult GetTeamsListCsv()
        {
            try
            {
                var memStream = CSVUtil.GetResourceListCSV<Team>(_repository, _csvService, false);

                // Lets browser scripts on another origin read Content-Disposition and so the file
                // name; the key is checked first because adding a header that is already present
                // throws.
                if (!Response.Headers.ContainsKey("Access-Control-Expose-Headers"))
                {
                    Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                }
                // The name embeds the server's local time formatted by the current culture, so its
                // exact shape depends on that culture.
                var fileName = "teamlist_execution" + DateTime.Now.ToString() + ".csv";
                return File(memStream.ToArray(), "application/csv", fileName);
            }
            catch (Exception e)
            {
                _logger.LogError("" + e, new object[] { });
                return BadRequest();
            }
        }


        [HttpGet]
        public IActionResult GetTeamsList([FromQuery] PagingParams PagingParams, [FromQuery] FilterParams FilterParams)
        {
            try
            {
                // An empty sort key falls back to ID, so every page request reaches the repository
                // with a sort column.
                if (string.IsNullOrEmpty(FilterParams.SortBy))
                    FilterParams.SortBy = "ID";
                var pagedTeams = _repository.MasterRepo.TeamRepo.GetAll(PagingParams, FilterParams, null);
                // The body carries the page's rows, the paging info and the resource counts for
                // the same filter, computed by a separate ResourceUtil call.
                return Ok(new
                {
                    items = pagedTeams.Items,
                    pageinfo = pagedTeams.Pages,
                    resourceCounts = ResourceUtil.GetResourceCount<Team>(FilterParams, _repository)
                });
            }
            catch(Exception e)
            {
                _logger.LogError("" + e, new object[] { });
                return BadRequest();
            }
        }

        [HttpGet("count")]
        public IActionResult GetTeamsCount([FromQuery] FilterParams FilterParams)
        {
            return Ok(ResourceUtil.GetResourceCount<Team>(FilterParams, _repository));
        }

        [HttpPut("markForExecution")]
        public IActionResult MarkTeamsForExecution([FromBody] JObject requestBody, [FromQuery] FilterParams FilterParams)
        {
            // Reads the flag from execute or, when that key is absent, from markForExecution;
            // bool.Parse takes only true or false text in any case, and any other value throws out
            // of this action, which has no catch.
            bool execute = bool.Parse((string)(requestBody["execute"] ?? requestBody["markForExecution"]));
            // ResourceUtil applies the flag using FilterParams, and its return value is sent back
            // as the response body.
            return Ok(ResourceUtil.SetResourceMarkForExecution<Team>(execute, FilterParams, _repository));
        }

        [HttpGet("{Id}")]
        public IActionResult GetTeam([FromRoute]long Id)
        {
            try
            {
                var team = _repository.MasterRepo.TeamRepo.GetByID(Id);
                if (team == null)
                {
                    return NotFound("Team Not Exist");
                }
                return Ok(team);
            }
            catch(Exception e)
            {
                _logger.LogError("" + e, new object[] { });
                return BadRequest();
            }
        }

        [HttpPut("{Id}")]
        public IActionResult UpdateTeam([FromRoute]long Id, [FromBody]Team updatedTeam)
        {
            try
            {
                var team = _repository.MasterRepo.TeamRepo.GetByID(Id);
                if (team == null)
                {
                    return NotFound("Team Not Exist");
                }
                // The route ID overwrites any ID in the body, so the update targets the row whose
                // existence was checked above.
                updatedTeam.ID = Id;
                _repository.MasterRepo.TeamRepo.Update(updatedTeam);
                return Ok(updatedTeam);
            }
            catch(Exception e)
            {
                _logger.LogError("" + e, new object[] { });
                return BadRequest();
            }
        }
 
        [HttpPatch("{Id}")]
        public IActionResult PatchTeam([FromRoute]long Id, [FromBody] JsonPatchDocument<Team> patchDoc)
        {
            // With no patch document the action returns a 400 carrying an ApiError, so patch
            // errors use that shape rather than the plain strings used by GetTeam and UpdateTeam.
            if (patchDoc == null)
            {
                ApiError err = new ApiError(System.Net.HttpStatusCode.BadRequest, ErrorCode.Other)
                {
                    Message = "Patch Document is invalid."
                };
                return BadRequest(err);
            }
            var team = _repository.MasterRepo.TeamRepo.GetByID(Id);

            if (team == null)
            {
                ApiError err = new ApiError(System.Net.HttpStatusCode.NotFound, ErrorCode.Other)
                {
                    Message = "Team Not Exist"
                };
                return NotFound(err);
            }

            // An empty patch saves nothing and returns the team as loaded; otherwise the
            // operations change the loaded entity in place and that same entity is saved and
            // returned.
            if (patchDoc.Operations.Count > 0)
            {
                var path = patchDoc.Operations[0].path;
                var value = patchDoc.Operations[0].value;
                patchDoc.ApplyTo(team);
                _repository.MasterRepo.TeamRepo.Update(team);
            }
            return Ok(new { updatedTeam = team });
        }
 

        [HttpGet("validationstatus")]
        public IActionResult GetTeamValidationStatus()
        {
            // The option names are passed to ResourceUtil together with the repository, and
            // whatever it reports is returned as the body.
            string[] paramNames = PrinoVex.Web.Common.Constants.TeamWorkLoadOptions;
            object exeStatus = ResourceUtil.ExecuteResourceValidationStatus<Team>(paramNames, _repository);
            return Ok(exeStatus);
        }
    }

}
