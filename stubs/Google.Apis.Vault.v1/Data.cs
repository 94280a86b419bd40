// Stand-in for Google.Apis.Vault.v1, which is not served here: the data classes that
// PrinoVex.Web.GoogleVault reads and fills, with the Vault API's JSON names so that the matters and
// exports the stand-in keeps on disk read like the API's answers.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.Vault.v1.Data
{
    public class Matter
    {
        [JsonProperty("matterId")]
        public virtual string MatterId { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        /// <summary>OPEN, CLOSED or DELETED.</summary>
        [JsonProperty("state")]
        public virtual string State { get; set; }
    }

    public class ListMattersResponse
    {
        [JsonProperty("matters")]
        public virtual IList<Matter> Matters { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }
    }

    public class Export
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("matterId")]
        public virtual string MatterId { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        /// <summary>IN_PROGRESS, COMPLETED or FAILED.</summary>
        [JsonProperty("status")]
        public virtual string Status { get; set; }

        [JsonProperty("query")]
        public virtual Query Query { get; set; }

        [JsonProperty("exportOptions")]
        public virtual ExportOptions ExportOptions { get; set; }

        [JsonProperty("cloudStorageSink")]
        public virtual CloudStorageSink CloudStorageSink { get; set; }

        [JsonProperty("stats")]
        public virtual ExportStats Stats { get; set; }
    }

    public class ListExportsResponse
    {
        [JsonProperty("exports")]
        public virtual IList<Export> Exports { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }
    }

    /// <summary>The storage objects an export was written to.</summary>
    public class CloudStorageSink
    {
        [JsonProperty("files")]
        public virtual IList<CloudStorageFile> Files { get; set; }
    }

    public class CloudStorageFile
    {
        [JsonProperty("bucketName")]
        public virtual string BucketName { get; set; }

        [JsonProperty("objectName")]
        public virtual string ObjectName { get; set; }
    }

    public class ExportStats
    {
        [JsonProperty("exportedArtifactCount")]
        public virtual long? ExportedArtifactCount { get; set; }

        [JsonProperty("sizeInBytes")]
        public virtual long? SizeInBytes { get; set; }
    }

    /// <summary>What an export takes: the corpus (MAIL or DRIVE) of the accounts named.</summary>
    public class Query
    {
        [JsonProperty("corpus")]
        public virtual string Corpus { get; set; }

        [JsonProperty("dataScope")]
        public virtual string DataScope { get; set; }

        [JsonProperty("searchMethod")]
        public virtual string SearchMethod { get; set; }

        [JsonProperty("accountInfo")]
        public virtual AccountInfo AccountInfo { get; set; }

        [JsonProperty("startTime")]
        public virtual DateTime? StartTime { get; set; }

        [JsonProperty("endTime")]
        public virtual DateTime? EndTime { get; set; }

        [JsonProperty("mailOptions")]
        public virtual MailOptions MailOptions { get; set; }

        [JsonProperty("driveOptions")]
        public virtual DriveOptions DriveOptions { get; set; }
    }

    public class AccountInfo
    {
        [JsonProperty("emails")]
        public virtual IList<string> Emails { get; set; }
    }

    public class MailOptions
    {
        [JsonProperty("excludeDrafts")]
        public virtual bool? ExcludeDrafts { get; set; }
    }

    public class DriveOptions
    {
        [JsonProperty("includeSharedDrives")]
        public virtual bool? IncludeSharedDrives { get; set; }
    }

    public class ExportOptions
    {
        [JsonProperty("mailOptions")]
        public virtual MailExportOptions MailOptions { get; set; }

        [JsonProperty("driveOptions")]
        public virtual DriveExportOptions DriveOptions { get; set; }
    }

    public class MailExportOptions
    {
        /// <summary>MBOX or PST.</summary>
        [JsonProperty("exportFormat")]
        public virtual string ExportFormat { get; set; }
    }

    public class DriveExportOptions
    {
        [JsonProperty("includeAccessInfo")]
        public virtual bool? IncludeAccessInfo { get; set; }
    }

    /// <summary>The empty answer of a delete.</summary>
    public class Empty
    {
    }
}
