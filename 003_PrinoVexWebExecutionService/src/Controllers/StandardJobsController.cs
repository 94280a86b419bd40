/*
 * Serves an HTTP API for standard jobs: it looks jobs up by ID or by job name and resource name,
 * and creates jobs from either a JSON body or an uploaded CSV file. Both create paths load the
 * default project and resolve a standard job through JobUtil. They then add an ExecuteStandardJob
 * command to the queue shared through the constructor and answer 201 with the job and a polling
 * flag. That flag is true when the job's status is already Running. The CSV path first writes the
 * upload to disk, and it queues the command only after the file is closed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Model;
using ErrorCode = PrinoVex.Web.ExecutionService.Model.ErrorCode;
using PrinoVex.Web.ExecutionService.Utility;
using Project = PrinoVex.Web.DataProvider.Model.Master.Project;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [ApiController]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("api/[controller]")]
    public class StandardJobsController : ControllerBase
    {
        /// <summary>
        /// Gives access to the master repositories, which the create paths use to load the default
        /// project and which JobUtil uses to resolve jobs.
        /// </summary>
        private readonly IRepository _repository;

        /// <summary>
        /// Receives the queued commands. These requests only add commands to it and return without
        /// waiting for any of them to run.
        /// </summary>
        private readonly HandlerCommandQueue<HandlerCommand> _handlerCommandQueue;

        public StandardJobsController(
            IRepository repository, 
            HandlerCommandQueue<HandlerCommand> handlerCommandQueue)
        {
            _repository = repository;
            _handlerCommandQueue = handlerCommandQueue;
        }

        /// <summary>
        /// The int route constraint means this action only matches numeric segments. Other
        /// two-segment paths fall through to the name-based routes.
        /// </summary>
        [HttpGet("{jobId:int}")]
        public IActionResult GetJob([FromRoute] long jobId)
        {
            var job = _repository.MasterRepo.StandardJobRepo.GetByID(jobId);

            if (job == null)
            {
                return NotFound(new ApiError(System.Net.HttpStatusCode.NotFound, ErrorCode.JobNotFound)
                {
                    Message = "Job with the specified Id not found."
                });
            }

            return Ok(new { Job = job });
        }

        /// <summary>
        /// The route values are bound to the StandardJobName and ResourceName types. A segment that
        /// cannot be converted fails model binding before the repository lookup runs.
        /// </summary>
        [HttpGet("{StandardJobName}/{ResourceName}")]
        public IActionResult GetStandardJob([FromRoute] StandardJobName StandardJobName, [FromRoute] ResourceName ResourceName)
        {
            var job = _repository.MasterRepo.StandardJobRepo.GetbyName(StandardJobName, ResourceName);

            if (job == null)
            {
                return NotFound(new ApiError(System.Net.HttpStatusCode.NotFound, ErrorCode.JobNotFound)
                {
                    Message = "Job not found."
                });
            }

            return Ok(new { job = job });
        }

        [HttpPost("{StandardJobName}/{ResourceName}")]
        public IActionResult CreateStandardJob([FromRoute] StandardJobName StandardJobName, [FromRoute] ResourceName ResourceName, [FromBody] dynamic jobConfiguration)
        {
            // The dynamic body is turned into its string form and passed on as the job
            // configuration. All validation and queuing happen in ProcessJobCreationRequest.
            return ProcessJobCreationRequest(StandardJobName, ResourceName, jobConfiguration.ToString());
        }

        /// <summary>
        /// This action shares its route and verb with CreateStandardJob. The Consumes attribute
        /// limits it to multipart/form-data requests, and the upload binds to the form field named
        /// CsvFile.
        /// </summary>
        [HttpPost("{StandardJobName}/{ResourceName}")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> ImportCSVJob([FromRoute] StandardJobName standardJobName, [FromRoute] ResourceName ResourceName, IFormFile CsvFile)
        {
            // This is 30 × 1024 × 1024 bytes. The integer division in the size hint below gives
            // 31457280 / 1024 / 1024 = 30, so the message reads 30MB.
            var maximumCsvFileSizeBytes = 31457280;
            var isPolling = false; 
            var project = _repository.MasterRepo.ProjectRepo.GetDefaultProject();

            if (project == null)
            {
                return NotFound(new ApiError(System.Net.HttpStatusCode.NotFound, ErrorCode.ProjectNotFound)
                {
                    Message = "Default project not configured."
                });
            }

            if (CsvFile == null || CsvFile.Length == 0)
            {
                return BadRequest(new ApiError(System.Net.HttpStatusCode.BadRequest, ErrorCode.Other)
                {
                    Message = "Failed to upload CSV File",
                    Hint = "Please provide the CSV File to begin the Import Process."
                });
            }

            if (CsvFile.Length > maximumCsvFileSizeBytes)
            {
                return BadRequest(new ApiError(System.Net.HttpStatusCode.BadRequest, ErrorCode.Other)
                {
                    Message = "Failed to read CSV File",
                    Hint = $"The CSV File size exceeds the Maximum File Size Limit. The Maximum size supported is {maximumCsvFileSizeBytes / 1024 / 1024}MB."
                });
            }

            // string.Equals compares ordinally, so the match is case-sensitive. For example,
            // "data.csv" passes but "data.CSV" is rejected.
            if (!string.Equals(System.IO.Path.GetExtension(CsvFile.FileName), ".csv"))
            {
                return BadRequest(new ApiError(System.Net.HttpStatusCode.BadRequest, ErrorCode.Other)
                {
                    Message = "Unsupported File Type",
                    Hint = "The uploaded File is not supported for importing. Please provide a valid CSV File."
                });
            }

            // An empty configuration string is passed here, where the JSON path passes the body
            // text.
            var standardJob = JobUtil.GetStandardJob(_repository, standardJobName, ResourceName, string.Empty);

            if (standardJob == null)
            {
                return BadRequest(new ApiError(System.Net.HttpStatusCode.Conflict, ErrorCode.JobCreationFailed)
                {
                    Message = "The configured pattern does not require a source or matches."
                });
            }

            // A job that is already Running is still queued again. The Polling flag tells the
            // caller about the job's current state.
            if (standardJob.Status == JobStatus.Running)
            {
                isPolling = true;
            }

            // The path depends only on the job name, not on the resource name. Uploads for the
            // same job name under different resources therefore target the same file.
            var filePath = System.IO.Path.Combine(Helper.GetAppDataFolderPath(), "CSVImports", $"{standardJobName.ToString()}.csv");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

            //Rename the existing CSV File
            if (System.IO.File.Exists(filePath))
            {
                // The previous upload is moved aside first, so FileMode.Create below does not
                // overwrite it.
                FileUtil.RenameExistingFile(filePath);
            }

            // FileMode.Create truncates or creates the file, and the file is written and closed
            // before the command is queued, so the background job never sees a partial or open file.
            using (var stream = System.IO.File.Open(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                await CsvFile.CopyToAsync(stream);
                stream.Close();

                // Unlike the JSON path, this command carries no HandlerContext, only the job name,
                // resource name and project.
                var handlerCommand = new HandlerCommand
                {
                    Command = Commands.ExecuteStandardJob,
                    Parameters = new HandlerCommandParams()
                    {
                        StandardJobName = standardJobName,
                        ResourceName = ResourceName,
                        Project = project
                    }
                };

                _handlerCommandQueue.Add(handlerCommand);

                // 201 reports that the job was queued, not that it ran.
                return StatusCode(201, new { Job = standardJob, Polling = isPolling });
            }
        }

        /// <summary>
        /// NonAction keeps routing from treating this helper as an endpoint. It holds the checks
        /// and queuing that are shared with the JSON create action.
        /// </summary>
        [NonAction]
        private IActionResult ProcessJobCreationRequest(StandardJobName standardJobName, ResourceName ResourceName, string jobConfiguration)
        {
            var isPolling = false;

            Project project = _repository.MasterRepo.ProjectRepo.GetDefaultProject();

            if (project == null)
            {
                return NotFound(new ApiError(System.Net.HttpStatusCode.NotFound, ErrorCode.ProjectNotFound)
                {
                    Message = "Default project not configured."
                });
            }

            var standardJob = JobUtil.GetStandardJob(_repository, standardJobName, ResourceName, jobConfiguration);

            if (standardJob == null)
            {
                return BadRequest(new ApiError(System.Net.HttpStatusCode.BadRequest, ErrorCode.JobCreationFailed)
                {
                    Message = "The configured pattern does not require a source or matches."
                });
            }

            if (standardJob.Status == JobStatus.Running)
            {
                isPolling = true;
            }

            // The context records the Erp origin, the job's ID and the job itself, so the handler
            // receives the resolved job along with the command.
            var handlerContext = new HandlerContext(InvokeOrigin.Erp, standardJob.ID, standardJob);

            //Add the Handler Command to the Queue
            var handlerCommand = new HandlerCommand
            {
                Command = Commands.ExecuteStandardJob,
                Parameters = new HandlerCommandParams()
                {
                    Project = project,
                    StandardJobName = standardJobName,
                    ResourceName = ResourceName,
                    Context = handlerContext
                }
            };

            _handlerCommandQueue.Add(handlerCommand);

            return StatusCode(201, new { Job = standardJob, Polling = isPolling });
        }
    }
}
