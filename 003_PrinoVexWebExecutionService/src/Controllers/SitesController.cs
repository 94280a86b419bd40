/*
 * Serves HTTP endpoints for site records under api/sites, each reading or writing through the
 * injected repository's MasterRepo.SiteRepo. The list, count, CSV, mark-for-execution and
 * validation-status actions pass Site as the type argument to the shared ResourceUtil or CSVUtil
 * helpers. The single-record actions load the site by ID first and answer 404 when nothing is
 * found. GetSitesList, GetSiteListCSV, GetSite and UpdateSite catch exceptions, log them and
 * return an empty 400, while the count, patch, mark and validation actions let exceptions
 * propagate.
 */
using System;
using System.IO;
using System.Net;
using PrinoVex.Web.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.ExecutionService.Services;
using PrinoVex.Web.ExecutionService.Utility;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Model;
using ErrorCode = PrinoVex.Web.ExecutionService.Model.ErrorCode;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.JsonPatch;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    /// <summary>
    /// Exposes APIs for Site CRUD operations.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class SitesController : ControllerBase
    {
        private readonly IRepository _repository;
        /// <summary>
        /// The logger's category type is ProjectsController, so entries written here are
        /// categorized under that type's name.
        /// </summary>
        private readonly ILogger<ProjectsController> _logger;
        private readonly ICSVService _csvService;

        /// <summary>
        /// Constructor Initializes the objects
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="logger"></param>
        /// <param name="csvService"></param>
        public SitesController(IRepository repository, ILogger<ProjectsController> logger, ICSVService csvService)

        {
            _repository = repository;
            _logger = logger;
            _csvService = csvService;
        }

        /// <summary>
        /// Fetches sites list
        /// </summary>
        /// <param name="PagingParams"></param>
        /// <param name="FilterParams"></param>
        /// <returns></returns>
        [HttpGet]
        public IActionResult GetSitesList([FromQuery] PagingParams PagingParams, [FromQuery] FilterParams FilterParams)
        {
            try
            {
                // A missing or empty SortBy falls back to "Name", so the list always has a sort
                // column.
                if (string.IsNullOrEmpty(FilterParams.SortBy))
                {
                    FilterParams.SortBy = nameof(Site.Name);
                }
                // Items holds the current page and Pages holds the paging details, and both are
                // returned as they are.
                var customerList = _repository.MasterRepo.SiteRepo.GetAll(PagingParams, FilterParams, null);
                // ResourceStats is computed by a separate count query with the same filter, so one
                // response carries both the page and the totals.
                var result = new
                {
                    Data = customerList.Items,
                    Paging = customerList.Pages,
                    ResourceStats = ResourceUtil.GetResourceCount<Site>(FilterParams, _repository)
                };

                return Ok(result);
            }
            catch (Exception e)
            {
                _logger.LogError("Error while getting Sites list  " + e);
                // As in the other actions, the response is an empty 400.
                return BadRequest();
            }
        }

        /// <summary>
        /// Fetch CSV of Site list
        /// </summary>
        /// <returns></returns>
        [Consumes("application/sitelist.csv")]
        [HttpGet]
        public IActionResult GetSiteListCSV()
        {
            try
            {
                // The whole CSV is built in memory before anything is written to the response.
                var memStream = CSVUtil.GetResourceListCSV<Site>(_repository, _csvService, true);
                // Adding a header key that already exists throws, so the check keeps a second add
                // from failing the download.
                if (!Response.Headers.ContainsKey("Access-Control-Expose-Headers"))
                {
                    // Support CORS for Downloading files
                    Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                }
                // The name includes the server's local time, formatted with the current culture's
                // date and time pattern.
                string csvname = "Sites " + DateTime.Now.ToString() + ".csv";
                {
                    // ToArray copies the stream's contents into the response body, and the file
                    // name goes into the Content-Disposition header that the header above lets
                    // browser scripts read.
                    return File(memStream.ToArray(), "application/octet-stream", csvname);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Error while getting Sites list CSV : " + e);
                return BadRequest();
            }
        }

        /// <summary>
        /// Fetches count of Sites matching the filter condition
        /// </summary>
        /// <param name="FilterParams"></param>
        /// <returns></returns>
        [HttpGet("count")]
        public IActionResult GetSitesCount([FromQuery] FilterParams FilterParams)
        {
            // Unlike the list action, SortBy is not defaulted here and exceptions are not caught.
            return Ok(ResourceUtil.GetResourceCount<Site>(FilterParams, _repository));
        }

        /// <summary>
        /// Fetch the Site matching the SiteId
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpGet("{Id}")]
        public IActionResult GetSite([FromRoute] long Id)
        {
            try
            {
                var site = _repository.MasterRepo.SiteRepo.GetByID(Id);
                // The 404 body is a plain string, whereas PatchSite returns an ApiError object.
                if (site == null)
                {
                    return NotFound("Site with given ID not found");
                }
                return Ok(site);
            }
            catch (Exception e)
            {
                _logger.LogError("Error while getting Site : " + e);
                return BadRequest();
            }
        }

        /// <summary>
        /// Update Site matching the SiteId 
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="updatedSite"></param>
        /// <returns></returns>
        [HttpPut("{Id}")]
        public IActionResult UpdateSite([FromRoute] long Id, [FromBody] Site updatedSite)
        {
            try
            {
                // The loaded entity only proves the record exists, because the request body
                // replaces it in full.
                var site = _repository.MasterRepo.SiteRepo.GetByID(Id);
                if (site == null)
                {
                    return NotFound("Site with given ID not found");
                }

                // The route Id overrides any ID in the body. For example, PUT api/sites/7 with a
                // body ID of 3 updates site 7.
                updatedSite.ID = Id;
                _repository.MasterRepo.SiteRepo.Update(updatedSite);
                return Ok(updatedSite);
            }
            catch (Exception e)
            {
                _logger.LogError("Error while updating Site : " + e);
                return BadRequest();
            }
        }

        /// <summary>
        /// Patch to update the Site
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="patchDoc"></param>
        /// <returns></returns>
        [HttpPatch("{Id}")]
        public IActionResult PatchSite([FromRoute] long Id, [FromBody] JsonPatchDocument<Site> patchDoc)
        {
            // patchDoc is null when the body is missing or cannot be bound as a JSON Patch
            // document.
            if (patchDoc == null)
            {
                return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.Other)
                {
                    Message = "Please check the request body"
                });
            }

            var site = _repository.MasterRepo.SiteRepo.GetByID(Id);
            if (site == null)
            {
                return NotFound(new ApiError(HttpStatusCode.NotFound, ErrorCode.Other)
                {
                    Message = "Site with given ID not found"
                });
            }

            // An empty operation list skips the write and returns the stored site unchanged.
            if (patchDoc.Operations.Count > 0)
            {
                // The operations change the loaded entity in place, and that entity is then saved.
                // An operation that cannot be applied throws out of the action, since nothing here
                // catches it.
                patchDoc.ApplyTo(site);
                _repository.MasterRepo.SiteRepo.Update(site);
            }

            // The site is wrapped in Data, the same key the list action uses for its items.
            return Ok(new { Data = site });
        }

        /// <summary>
        /// Marks Sites matching the filter condition for execution
        /// </summary>
        /// <param name="requestBody"></param>
        /// <param name="FilterParams"></param>
        /// <returns></returns>
        [HttpPut("markForExecution")]
        public IActionResult MarkSitesForExecution([FromBody] JObject requestBody, [FromQuery] FilterParams FilterParams)
        {
            // The value must read as "true" or "false", ignoring case, and a JSON boolean also
            // converts to that text. If the key is missing, bool.Parse gets null and throws.
            bool markForExecution = bool.Parse((string)requestBody["markForExecution"]);
            return Ok(ResourceUtil.SetResourceMarkForExecution<Site>(markForExecution, FilterParams, _repository));
        }

        /// <summary>
        /// Fetches validation status of Sites matching WorkLoadOptions
        /// </summary>
        /// <returns></returns>
        [HttpGet("validationstatus")]
        public IActionResult GetSitesValidationStatus()
        {
            // The workload options come from a shared constant and are not taken from the request.
            var options = Constants.SiteWorkLoadOptions;
            var result = ResourceUtil.ExecuteResourceValidationStatus<Site>(options, _repository);
            return Ok(result);
        }
    }
}
