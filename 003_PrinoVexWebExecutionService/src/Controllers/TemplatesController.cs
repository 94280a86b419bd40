/*
 * Serves downloadable Excel mapping templates, one per TemplateName, from files in the application
 * data folder. Each template's file comes from the Template section of the injected AppSettings.
 * For user mapping, the default project's mode picks among backup, export, GVault downloader and
 * standard variants. The chosen file is read whole into memory and returned as an attachment,
 * while a missing file or any exception gives a 400.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionService.Model;
using PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.ExecutionService.Services;
using PrinoVex.Web.ExecutionService.Utility;
using System;
using System.IO;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class TemplatesController:ControllerBase
    {
        private readonly IRepository _repository;
        private readonly AppSettings _appSettings;
        private readonly ILogger<ProjectsController> _logger;

        public TemplatesController(IRepository repository, ILogger<ProjectsController> logger, IOptions<AppSettings> AppSettings)
        {
            _repository = repository;
            _logger = logger;
            _appSettings = AppSettings.Value;
        }

        /// <summary>
        /// The route segment binds to the TemplateName enum; text that doesn't convert fails model
        /// binding, which ApiController answers with 400 before this runs, while enum values
        /// without a case here reach default.
        /// </summary>
        [HttpGet("{templateName}")]
        public IActionResult GetTemplate([FromRoute]TemplateName templateName)
        {
            try
            {
                string filePath = String.Empty;
                string exportFileName = String.Empty;
                // Loaded for every template, though only the UserMapping branch reads its
                // ProjectMode.
                var project = _repository.MasterRepo.ProjectRepo.GetDefaultProject();
                switch (templateName)
                {
                    // Each mode has its own source file, but all four variants download under the
                    // same name user_mapping.xlsx; any mode not listed falls to the standard
                    // template.
                    case TemplateName.UserMapping:
                        if (project.ProjectMode == ProjectMode.Backup)
                        {
                            // Paths are joined by plain concatenation with no separator added, so
                            // the setting's value must fit directly onto the folder path.
                            filePath = Helper.GetAppDataFolderPath() + _appSettings.Template.BackupUserMappingTemplate;
                            exportFileName = "user_mapping.xlsx";
                        }
                        else if (project.ProjectMode == ProjectMode.Export)
                        {
                            filePath = Helper.GetAppDataFolderPath() + _appSettings.Template.ExportUserMappingTemplate;
                            exportFileName = "user_mapping.xlsx";
                        }
                        else if (project.ProjectMode == ProjectMode.GVaultDownloader)
                        {
                            filePath = Helper.GetAppDataFolderPath() + _appSettings.Template.GvaultUserMappingTemplate;
                            exportFileName = "user_mapping.xlsx";
                        }
                        else
                        {
                            filePath = Helper.GetAppDataFolderPath() + _appSettings.Template.UserMappingTemplate;
                            exportFileName = "user_mapping.xlsx";
                        }
                        break;
                    case TemplateName.GroupMapping:
                        filePath = Helper.GetAppDataFolderPath() + _appSettings.Template.GroupMappingTemplate;
                        exportFileName = "group_mapping.xlsx";
                        break;
                    case TemplateName.TeamMapping:
                        filePath = Helper.GetAppDataFolderPath() + _appSettings.Template.TeamMappingTemplate;
                        exportFileName = "team_mapping.xlsx";
                        break;
                    case TemplateName.SiteMapping:
                        filePath = Helper.GetAppDataFolderPath() + _appSettings.Template.SiteMappingTemplate;
                        exportFileName = "site_mapping.xlsx";
                        break;
                    default:
                        return BadRequest("Invalid Template");
                }

                // Checked before reading so an absent template gives a specific message instead of
                // the generic 400 from the catch.
                if (!System.IO.File.Exists(filePath))
                {
                    return BadRequest("No Template Available");
                }
                var memory = System.IO.File.ReadAllBytes(filePath);
                // Exposes Content-Disposition to cross-origin scripts so they can read the
                // download name; the key is checked first because adding an existing header
                // throws.
                if (!Response.Headers.ContainsKey("Access-Control-Expose-Headers"))
                {
                    Response.Headers.Add("Access-Control-Expose-Headers", "Content-Disposition");
                }
                return File(memory, "application/xlsx", exportFileName);
                
            }
            catch (Exception e)
            {
                // Logs the exception text and returns a 400 with no body, so the caller sees no
                // cause.
                _logger.LogError("" + e, new object[] { });
                return BadRequest();
            }
        }
    }
}
