/*
 * Serves a detailed execution report for download. It finds the standard job that generates
 * detailed reports for the given resource, reads the report path from that job's JSON
 * configuration, and returns the file's bytes as an attachment. A missing job, an empty
 * configuration or a nonexistent file all give the same 400 "No job found" error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Model;
using ErrorCode = PrinoVex.Web.ExecutionService.Model.ErrorCode;
using PrinoVex.Web.ExecutionService.Services;
using PrinoVex.Web.ExecutionService.Utility;
using System.IO;
using System.Net;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class FileController : ControllerBase
    {
        private readonly IRepository repository;

        #region CON'T
        public FileController(IRepository repository)
        {
            this.repository = repository;
        }
        #endregion

        [HttpGet("detailedexecutionreport/{ResourceName}")]
        public IActionResult GetDetailedReport(ResourceName ResourceName)
        {
            // The job is found by a fixed job name together with the resource name taken from the
            // route.
            var standardJob = repository.MasterRepo.StandardJobRepo.GetbyName(StandardJobName.GenerateDetailedReport, ResourceName);
            if (standardJob == null)
            {
                return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.JobNotFound) { Message = "No job found" });
            }

            if (string.IsNullOrEmpty(standardJob.JobConfiguration))
            {
                return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.JobNotFound) { Message = "No job found" });
            }

            dynamic jobConfiguration = JObject.Parse(standardJob.JobConfiguration);

            // Despite the variable name, reportPath must name a file, because File.Exists returns
            // false for a directory.
            string localDirectory = jobConfiguration.reportPath;

            if (!System.IO.File.Exists(localDirectory))
            {
                return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.JobNotFound) { Message = "No job found" });
            }
            // The whole report is read into memory before it is sent.
            byte[] fileBytes = global::System.IO.File.ReadAllBytes(localDirectory);

            string fileName = Path.GetFileName(localDirectory);
            // Cross-origin browser scripts can read Content-Disposition, and so the file name,
            // only if it is exposed; the check keeps the header from being added twice.
            if (!Response.Headers.ContainsKey("Access-Control-Expose-Headers"))
            {
                Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
            }


            // Passing a file name makes the response a download attachment with that name.
            return File(fileBytes, "application/octet-stream", fileName);
        }

    }
}
