using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Threading.Tasks;
using static PrinoVex.Web.Common.JsonTranslator;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Most setters are private, so values change only through Newtonsoft.Json, which can write
    /// them because of the JsonProperty attribute; any value missing from the JSON keeps its
    /// initializer default.
    /// </summary>
    public class ModuleSettings
    {
        /// <summary>
        /// Whether a license is required
        /// </summary>
        [JsonProperty]
        public bool LicenseRequired { get; set; } = true;

        /// <summary>
        /// Number of concurrent users
        /// </summary>
        [JsonProperty]
        public int ConcurrentUsers { get; private set; } = 1;

        /// <summary>
        /// Number of users to be loaded
        /// </summary>
        [JsonProperty]
        public int UserListPageSize { get; private set; } = 100;

        /// <summary>
        /// Defaults to 100, the same as UserListPageSize; the count this threshold applies to is
        /// set by the code that reads it.
        /// </summary>
        [JsonProperty]
        public int UpdatedJobAfter { get; private set; } = 100;

        /// <summary>
        /// Names here match the property names of the content types below; Category, Task and the
        /// team and site types are not in the default order.
        /// </summary>
        [JsonProperty]
        public string[] WorkLoadOrder { get; private set; } = new string[] { "Email", "Document", "Contact", "Calendar" };
        [JsonProperty]
        public ModuleWorkLoadOptions Email { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions Document { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions Contact { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions Calendar { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions Category { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions Task { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions GroupMember { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions TeamMember { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions TeamChannel { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions TeamChannelMessage { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions TeamChannelFile { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions SiteDocumentLibrary { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions SiteDocumentLibraryFile { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions SiteGenericList { get; private set; } = new ModuleWorkLoadOptions();
        [JsonProperty]
        public ModuleWorkLoadOptions SiteGenericListItem { get; private set; } = new ModuleWorkLoadOptions();

        /// <summary>
        /// How document content is uploaded chunk by chunk.
        /// </summary>
        [JsonProperty]
        public ModuleChunkOptions Chunk { get; private set; } = new ModuleChunkOptions();


    }

    public class ModuleChunkOptions
    {
        /// <summary>
        /// Read the next chunk while the one before is written; off, chunks go one at a time.
        /// </summary>
        [JsonProperty]
        public bool UseAsyncChunk { get; private set; } = false;
    }

    /// <summary>
    /// Per content type options; each ModuleSettings property holds its own instance, so changing
    /// one content type does not affect another.
    /// </summary>
    public class ModuleWorkLoadOptions
    {

        /// <summary>
        /// Defaults to true, so every content type counts as applicable unless the JSON turns it
        /// off.
        /// </summary>
        [JsonProperty]
        public bool IsApplicable { get; private set; } = true;

        /// <summary>
        /// Enum for splitting type for the work :
        /// eg for emails you can split by folder or or by item count
        /// if you choose folder then ChunkSize will not apply 
        /// if you choose folder and folder has more number of items that item count they will be split 
        /// <para>
        /// Note : for email if you select folder type then MigrateFolderStructure
        /// will be forced to true
        /// </para>
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty]
        public JobSplitType SplitType { get; private set; } = JobSplitType.Count;

        /// <summary>
        /// Defaults to one job at a time for this content type.
        /// </summary>
        [JsonProperty]
        public int ConcurrentJobs { get; private set; } = 1;
        [JsonProperty]
        public int ConcurrentItems { get; private set; } = 2;
        /// <summary>
        /// Concurrency setting kept separate from ConcurrentItems so that the number of items run
        /// in parallel on a retry of failed items can be set on its own; defaults to 2, the same as
        /// ConcurrentItems.
        /// </summary>
        [JsonProperty]
        public int ConcurrentFailedItems { get; private set; } = 2;
        /// <summary>
        /// Width in days of each date window when work is split by date; with the default of 30 and
        /// the 1990-01-01 start date, each job covers about one month.
        /// </summary>
        [JsonProperty]
        public int SplitByDays { get; private set; } = 30;

        /// <summary>
        /// Page size for listing the items of this content type, separate from the user page size
        /// in ModuleSettings.
        /// </summary>
        [JsonProperty]
        public int ListPageSize { get; private set; } = 100;

        /// <summary> 
        /// Source side attribute , will be used with DateOption.SPLIT for splitting by date 
        /// migration starting point for job creation , earliest server date supported by source X side settings will override it 
        /// </summary>
        [JsonProperty]
        public DateTime MinSupportedStartDate { get; private set; } = new DateTime(1990, 1, 1);

        /// <summary>
        /// Defaults to false, so no root folder is created unless the JSON sets it.
        /// </summary>
        [JsonProperty]
        public bool CreateRootFolder { get; private set; } = false;


        /// <summary>
        /// Either change the path names or ignore the subsequent occurences of the same path
        /// </summary>
        [JsonProperty]
        public bool RequiredUniqueName { get; private set; } = false;



        /// <summary>
        /// Min Chunck Size required for the chuks to be processed by the server
        /// </summary>
        [JsonProperty]
        public int ChunkSize { get; private set; } = 10 * 1024 * 1024;

        /// <summary>
        /// Do the permissions need to be applied to the destination 
        /// </summary>
        [JsonProperty]
        public bool MigratePermissions { get; set; } = true;

        /// <summary>
        /// Settable from code as well as JSON, like MigratePermissions; defaults to true.
        /// </summary>
        [JsonProperty]
        public bool UseGroupMapping { get; set; } = true;

        /// <summary>
        /// Max path length supported by destination for this data type 
        /// </summary>
        [JsonProperty]
        public int MaxPathLength { get; private set; } = 1000;

        /// <summary>
        /// Max file name length supported for this data type
        /// 
        /// </summary>
        [JsonProperty]
        public int MaxFileNameLength { get; private set; } = 1000;

        /// <summary>
        /// max folder name supported length for thos data type
        /// </summary>
        [JsonProperty]
        public int MaxFolderNameLength { get; private set; } = 1000;


        /// <summary>
        /// Source migration mode
        /// </summary>
        [JsonProperty]
        public ModuleMode SourceMode { get; private set; } = ModuleMode.Server;
        /// <summary>
        /// Destination Module Mode
        /// </summary>
        [JsonProperty]
        public ModuleMode DestinationMode { get; private set; } = ModuleMode.Server;

        /// <summary>
        /// Atleast one Export mode will be supported the mode will set the services respectively 
        /// for direct upload one database upload or the one drive upload 
        /// </summary>
        [JsonProperty]
        public Common.ExportMode DestinationExportMode { get; private set; } = Common.ExportMode.Direct;
        /// <summary>
        /// what would be the source export mode for the jobs 
        /// </summary>
        [JsonProperty]
        public Common.ExportMode SourceExportMode { get; private set; } = Common.ExportMode.Direct;

        /// <summary>
        /// No initializer, so this stays null unless the JSON supplies it; readers must allow for
        /// null.
        /// </summary>
        [JsonProperty]
        public ResourceSettings ResourceSettings { get; private set; }
        /// <summary>
        /// Is the resource nested resource item<para>
        /// eg : incase of onedrve - sub folders</para>
        /// <para>
        /// for PST source - sub folders
        /// </para>
        /// <para>
        /// for json -is-folder
        /// </para>
        /// </summary>
        [JsonProperty]
        public bool IsNestedResource { get; private set; } = false;

        /// <summary>
        /// Defaults to false, so a content type is not a default one unless the JSON says so.
        /// </summary>
        [JsonProperty]

        public bool IsDefaultWorkLoad { get; private set; } = false;
        /// <summary>
        /// Filter details given by user for the content extraction 
        /// </summary>
        [JsonProperty]
        public Common.Filter QueryFilter { get; private set; }

        /// <summary>
        /// Body text of a message is extracted (HTML tags and entities taken out), and with it
        /// the text of its attachments.
        /// </summary>
        [JsonProperty]
        public bool TextExtraction { get; private set; } = false;
        [JsonProperty]
        public bool TextExtractionWithAttachment { get; private set; } = false;

        /// <summary>
        /// How members' permissions are written on the destination.
        /// </summary>
        [JsonProperty]
        public PermissionConfigurations permissionConfigurations { get; private set; } = new PermissionConfigurations();

        /// <summary>
        /// The destination's security group for devices of team and group members; none unless
        /// the JSON names one.
        /// </summary>
        [JsonProperty]
        public DestinationMailboxAttributes destinationMailboxAttributes { get; private set; }

        /// <summary>
        /// The source master list whose alias is set on written members; none unless the JSON
        /// names one.
        /// </summary>
        [JsonProperty]
        public SourceMasterSetting SourceMaster { get; private set; }
    }

    public class PermissionConfigurations
    {
        /// <summary>
        /// Create each member's group on the destination before its permissions are written.
        /// </summary>
        [JsonProperty]
        public bool WritePermissionUsingSourceMaster { get; private set; } = false;
    }

    public class DestinationMailboxAttributes
    {
        [JsonProperty]
        public bool IsDevicesSecurityGroupAssigned { get; private set; } = false;
        [JsonProperty]
        public string SecurityGroupUniqueName { get; private set; }
    }

}
