/*
 * Exposes REST endpoints for Group records, and every action requires an authorized caller. Single
 * reads, full updates and patches go through repository.MasterRepo.GroupRepo. Listing counts, CSV
 * export, bulk mark-for-execution and validation status go to the generic ResourceUtil and CSVUtil
 * helpers with Group as the type argument. GetGroupsList, GetGroupListCSV, GetGroup and
 * UpdateGroup catch any exception, log it and return a bodiless 400. PatchGroup, GetGroupsCount,
 * MarkGroupsForExecution and GetGroupValidationStatus have no try/catch of their own.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.ExecutionService.Model;
using PrinoVex.Web.ExecutionService.Services;
using PrinoVex.Web.ExecutionService.Utility;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class GroupsController : ControllerBase
    {
        private readonly IRepository repository;
        private readonly ILogger<ProjectsController> logger;
        private readonly ICSVService csvService;


        #region CON'T 
        public GroupsController(IRepository repository, ILogger<ProjectsController> logger, ICSVService csvService)
        {
            this.repository = repository;
            this.logger = logger;
            this.csvService = csvService;
        }
        #endregion


        #region REST CALLS
        [HttpGet]
        //GET: api/groups
        public IActionResult GetGroupsList([FromQuery] PagingParams PagingParams, [FromQuery] FilterParams FilterParams)
        {
            try
            {
                // When no sort is given, the list is sorted by group name. The change is made on
                // FilterParams itself, so the count below sees the same filter object.
                if (string.IsNullOrEmpty(FilterParams.SortBy))
                {
                    FilterParams.SortBy = nameof(Group.Name);
                }
                var groups = repository.MasterRepo.GroupRepo.GetAll(PagingParams, FilterParams);

                // The response holds the page of items, the page count, and counts worked out from
                // the same FilterParams as the page query.
                return Ok(
                     new
                     {
                         groups.Items,
                         groups.Pages,
                         Counts = ResourceUtil.GetResourceCount<Group>(FilterParams, repository)
                     }
                 );
            }
            catch (Exception e)
            {
                logger.LogError("Exception while GetGroupsList" + e);
                return BadRequest();
            }
        }

        /// <summary>
        /// Both this action and GetGroupsList are GETs on the same route. The Consumes media type
        /// lets routing choose this action when the request's Content-Type is that value.
        /// </summary>
        [Consumes("application/grouplist.csv")]
        [HttpGet]
        //GET: api/groups
        public IActionResult GetGroupListCSV()
        {
            try
            {
                MemoryStream memStream = CSVUtil.GetResourceListCSV<Group>(repository, csvService);

                // The browser code of a cross-origin caller can only read the download filename if
                // Content-Disposition is exposed. The ContainsKey check comes first because Add
                // throws on an existing key.
                if (!Response.Headers.ContainsKey("Access-Control-Expose-Headers"))
                {
                    Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                }

                // The timestamp uses local server time in the current culture's default format.
                string filename = "GroupList-" + DateTime.Now.ToString() + ".csv";
                // ToArray copies the whole stream content, whatever the stream's current position.
                return File(memStream.ToArray(), "application/octet-stream", filename);
            }
            catch (Exception e)
            {
                logger.LogError("Exception while GetGroupListCSV" + e);
                return BadRequest();
            }
        }


        [HttpGet("count")]
        //GET: api/groups/count
        public IActionResult GetGroupsCount([FromQuery] FilterParams FilterParams)
        {
            return Ok(ResourceUtil.GetResourceCount<Group>(FilterParams, repository));
        }

        [HttpGet("{Id}")]
        //GET: api/groups/{Id}        
        public IActionResult GetGroup([FromRoute] long Id)
        {
            try
            {
                Group group = repository.MasterRepo.GroupRepo.GetByID(Id);
                if (group == null)
                {
                    return NotFound("Group not found");
                }
                return Ok(group);

            }
            catch (Exception e)
            {
                logger.LogError("Exception while GetGroup" + e);
                return BadRequest();
            }
        }

        [HttpPut("{Id}")]
        //PUT: api/groups/{Id}
        public IActionResult UpdateGroup([FromRoute] long Id, [FromBody] Group updatedGroup)
        {
            try
            {
                // The loaded group is only used to prove the record exists. The stored record is
                // replaced with the request body, not merged with this copy.
                var group = repository.MasterRepo.GroupRepo.GetByID(Id);
                if (group == null)
                {
                    return NotFound("Group not found");
                }
                // The route Id overrides any ID in the body, so a body cannot point the update at
                // a different record.
                updatedGroup.ID = Id;
                repository.MasterRepo.GroupRepo.Update(updatedGroup);
                return Ok(updatedGroup);

            }
            catch (Exception e)
            {
                logger.LogError("Exception while UpdateGroup" + e);
                return BadRequest();
            }
        }


        [HttpPatch("{Id}")]
        //PATCH: api/groups/{Id}
        public IActionResult PatchGroup([FromRoute] long Id, [FromBody] JsonPatchDocument<Group> patchDoc)
        {
            // The patch document is null when the body is missing or cannot be bound.
            if (patchDoc == null)
            {
                return BadRequest(new ApiError(System.Net.HttpStatusCode.BadRequest, ErrorCode.Other) { Message = "Patch doc is null" });
            }
            var group = repository.MasterRepo.GroupRepo.GetByID(Id);
            if (group == null)
            {
                return NotFound(new ApiError(System.Net.HttpStatusCode.NotFound, ErrorCode.Other) { Message = "Group not found" });
            }

            // An empty operation list skips the write but still returns 200 with the current
            // group.
            if (patchDoc.Operations.Count > 0)
            {
                patchDoc.ApplyTo(group);
                repository.MasterRepo.GroupRepo.Update(group);
            }
            // Unlike GetGroup, the group is wrapped in an object with a "group" property.
            return Ok(new
            {
                group
            }
            );
        }

        [HttpPut]
        [Route("markForExecution")]
        public IActionResult MarkGroupsForExecution([FromBody] JObject requestBody, [FromQuery] FilterParams FilterParams)
        {
            // The value must be the text "true" or "false" (case-insensitive). A missing key or
            // any other value makes Parse throw, and nothing in this action catches it.
            var markForExecution = Boolean.Parse((string)requestBody["markForExecution"]);

            // The flag is applied to every group matching FilterParams, not to a list of ids.
            return Ok(ResourceUtil.SetResourceMarkForExecution<Group>(markForExecution, FilterParams, repository));
        }
        #endregion

        [HttpGet("validationstatus")]
        //GET: api/groups/validationstatus
        public IActionResult GetGroupValidationStatus()
        {
            // These option names are the properties that the validation helper checks across all
            // groups.
            string[] properties = PrinoVex.Web.Common.Constants.GroupWorkLoadOptions;

            var status = ResourceUtil.ExecuteResourceValidationStatus<Group>(properties, repository);
            return Ok(status);

        }
    }
}
