/*
 * Shared constants for the Elasticsearch provider, including the extension lists that mark
 * attachments eligible for image analysis or OCR.
 */
using System.Collections.Generic;

namespace PrinoVex.Web.ElasticSearch
{
    public class ElasticConstant
    {
        public const string AuthToken = @"Bearer YOUR_AUTH_TOKEN";

        public const long MigratorPluginID = 270;

        public static readonly IEnumerable<string> SupportedExtensionsforIA = new List<string>()
        {
            ".jpeg", ".jpg", ".png", ".bmp", ".gif", ".jfif", ".tiff", ".tif"
        };

        /// <summary>
        /// Same as the image-analysis list except .gif is left out.
        /// </summary>
        public static readonly IEnumerable<string> SupportedExtensionsForOCR = new List<string>()
        {
            ".jpeg", ".jpg", ".png", ".bmp", ".jfif", ".tiff", ".tif"
        };
    }
}
