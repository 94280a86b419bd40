using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrinoVex.Web.ExecutionService.Helpers
{
    /// <summary>
    /// Class AppSettings.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Gets or sets the root of upload.
        /// </summary>
        /// <value>The root of upload.</value>
        public string UploadPath { get; set; }

        /// <summary>
        /// Names of mapping template files, one per kind of mapping, read from configuration.
        /// </summary>
        public Template Template { get; set; }

        /// <summary>
        /// Gets or sets the license service.
        /// </summary>
        /// <value>The license service.</value>
        public LicenseService LicenseService { get; set; }
    }


    public class Template
    {
        public string UserMappingTemplate { get; set; }
        public string GroupMappingTemplate { get; set; }
        public string SiteMappingTemplate { get; set; }
        public string TeamMappingTemplate { get; set; }
        public string BackupUserMappingTemplate { get; set; }
        public string ExportUserMappingTemplate { get; set; }
        public string GvaultUserMappingTemplate { get; set; }

    }
    public class LicenseService
    {
        /// <summary>
        /// User agent string the license service requests send.
        /// </summary>
        public string UserAgent { get; set; }
    }

}
