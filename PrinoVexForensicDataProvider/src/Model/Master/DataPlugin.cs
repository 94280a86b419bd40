using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    /// <summary>
    /// Data Export Plugin.
    /// </summary>
    [Table("DataExportPlugin")]
    public class DataExportPlugin : DataPlugin
    {
        /// <summary>
        /// Gets or sets a value indicating whether multi threading.
        /// </summary>
        /// <value><c>true</c> if multi threading; otherwise, <c>false</c>.</value>
        public bool MultiThreading { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether folder hierarchy.
        /// </summary>
        /// <value><c>true</c> if folder hierarchy; otherwise, <c>false</c>.</value>
        public bool FolderHierarchy { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether I writer format.
        /// </summary>
        /// <value><c>true</c> if I writer format; otherwise, <c>false</c>.</value>
        public bool IWriterFormat { get; set; }

        /// <summary>
        /// Gets or sets the type of the workload.
        /// </summary>
        /// <value>The type of the workload.</value>
        public WorkloadType WorkloadType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether naming convention.
        /// </summary>
        /// <value><c>true</c> if naming convention; otherwise, <c>false</c>.</value>
        public bool NamingConvention { get; set; }

        /// <summary>
        /// Gets or sets the exclude duplicates.
        /// </summary>
        /// <value>The exclude duplicates.</value>
        public ExcludeDuplicate ExcludeDuplicate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether export as source.
        /// </summary>
        /// <value><c>true</c> if export as source; otherwise, <c>false</c>.</value>
        public bool ExportAsSource { get; set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:PrinoVex.Forensic.DataProvider.Model.Master.DataExportPlugin" /> class.
        /// </summary>
        public DataExportPlugin()
        {
            // Export plugins start with multi threading, folder hierarchy and the writer format
            // turned on. Code that builds a plugin and relies on bool defaults of false gets true
            // for these three.
            MultiThreading = true;
            FolderHierarchy = true;
            IWriterFormat = true;
        }
    }

    /// <summary>
    /// Each flag excludes duplicates for one item category independently. All flags default to
    /// false, so nothing is excluded unless a flag is set.
    /// </summary>
    public class ExcludeDuplicate
    {
        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="T:PrinoVex.Forensic.DataProvider.Model.Master.ExcludeDuplicate" /> email.
        /// </summary>
        /// <value><c>true</c> if email; otherwise, <c>false</c>.</value>
        public bool Email { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="T:PrinoVex.Forensic.DataProvider.Model.Master.ExcludeDuplicate" /> calendar.
        /// </summary>
        /// <value><c>true</c> if calendar; otherwise, <c>false</c>.</value>
        public bool Calendar { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="T:PrinoVex.Forensic.DataProvider.Model.Master.ExcludeDuplicate" /> chat.
        /// </summary>
        /// <value><c>true</c> if chat; otherwise, <c>false</c>.</value>
        public bool Chat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="T:PrinoVex.Forensic.DataProvider.Model.Master.ExcludeDuplicate" /> call.
        /// </summary>
        /// <value><c>true</c> if call; otherwise, <c>false</c>.</value>
        public bool Call { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="T:PrinoVex.Forensic.DataProvider.Model.Master.ExcludeDuplicate" /> sms.
        /// </summary>
        /// <value><c>true</c> if sms; otherwise, <c>false</c>.</value>
        public bool Sms { get; set; }
    }

    public partial class DataExportPluginConfiguration : IEntityTypeConfiguration<DataExportPlugin>
    {
    }

    /// <summary>
    /// Data Load Plugin Model.
    /// </summary>
    [Table("DataLoadPlugin")]
    public class DataLoadPlugin: DataPlugin
    {
        /// <summary>
        /// Gets or sets the type of the reader.
        /// </summary>
        /// <value>The type of the reader.</value>
        public ReaderType ReaderType { get; set; }

        /// <summary>
        /// Gets or sets the reader mode.
        /// </summary>
        /// <value>The reader mode.</value>
        public ReaderMode ReaderMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file based hash.
        /// </summary>
        /// <value><c>true</c> if file based hash; otherwise, <c>false</c>.</value>
        public bool FileBasedHash { get; set; }

        /// <summary>
        /// Gets or sets the keywords.
        /// </summary>
        /// <value>The keywords.</value>
        public string Keywords { get; set; }

        /// <summary>
        /// Gets or sets the load configuration.
        /// </summary>
        /// <value>The load configuration.</value>
        public DataLoadConfiguration PluginConfig { get; set; }

        /// <summary>
        /// Gets or sets the type of the scan.
        /// </summary>
        /// <value>The type of the scan.</value>
        public ScanType ScanType { get; set; }

        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        public ExecutionMode ExecutionMode { get; set; }

        /// <summary>
        /// Null until set; nothing in this class validates it.
        /// </summary>
        public string MigratorPlatform { get; set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:PrinoVex.Forensic.DataProvider.Model.Master.DataLoadPlugin" /> class.
        /// </summary>
        public DataLoadPlugin()
        {
            // FileBasedHash is explicitly off for new load plugins. PluginConfig is not created
            // here and stays null until assigned, so callers must check it before reading the
            // login details or the date filter.
            FileBasedHash = false;
        }
    }

    /// <summary>
    /// Data Load plugin configuration.
    /// </summary>
    public partial class DataLoadPluginConfiguration : IEntityTypeConfiguration<DataLoadPlugin>
    {
    }

    /// <summary>
    /// Holds the login details and date filter for a load plugin. PortNumber defaults to zero and
    /// the strings default to null when nothing is set. Password is kept as a plain string property
    /// here.
    /// </summary>
    public class DataLoadConfiguration
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>

        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>

        public string Password { get; set; }
        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>

        public string HostName { get; set; }
        /// <summary>
        /// Gets or sets the port number.
        /// </summary>
        /// <value>The port number.</value>

        public int PortNumber { get; set; }
        /// <summary>
        /// Gets or sets the date filter.
        /// </summary>
        /// <value>The date filter.</value>
        public DateFitler DateFilter { get; set; }        
    }

    /// <summary>
    /// The class name keeps its spelling as it stands. Renaming it changes the type that callers
    /// and mappings refer to. StartDate is stored exactly as given, with no normalization, so the
    /// time part of the start is kept.
    /// </summary>
    public class DateFitler
    {
        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The end date is reached through the EndDate property, so the normalization also runs
        /// whenever a value is loaded through that property.
        /// </summary>
        [NotMapped]
        private DateTime _endDate;
        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate { 
            // Returns the normalized value, which can differ from what was assigned. Code that
            // compares a set value with a read-back one should expect the time part to change.
            get { return _endDate; }
            // Normalizes any assigned value to 23:59:59 of the same day, so the range covers the
            // whole last day. For example, 2020-03-14 08:30 is stored as 2020-03-14 23:59:59.
            // Sub-second precision is dropped, so an event at 23:59:59.5 falls past the end. Kind
            // is not carried over, so a UTC value comes back as Unspecified.
            set { _endDate = new DateTime(value.Year, value.Month, value.Day, 23, 59, 59); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether apply date fitler.
        /// </summary>
        /// <value><c>true</c> if apply date fitler; otherwise, <c>false</c>.</value>
        public bool ApplyDateFitler { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether support date filter.
        /// </summary>
        /// <value><c>true</c> if support date filter; otherwise, <c>false</c>.</value>
        public bool SupportDateFilter { get; set; }
    }

    /// <summary>
    /// Data Plugin.
    /// </summary>
    public class DataPlugin: BaseEntity
    {

        /// <summary>
        /// Gets or sets the extensions.
        /// </summary>
        /// <value>The extensions.</value>
        public string Extensions { get; set; }
        /// <summary>
        /// Gets or sets the dll.
        /// </summary>
        /// <value>The dll.</value>
        public string Dll { get; set; }
        /// <summary>
        /// Gets or sets the factory.
        /// </summary>
        /// <value>The factory.</value>
        public string Factory { get; set; }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the plugin path.
        /// </summary>
        /// <value>The plugin path.</value>
        public string PluginPath { get; set; }

        /// <summary>
        /// Null until set; nothing in this class assigns or checks it, so uniqueness is not
        /// enforced here.
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// Shared by import and export plugins. The value can only be true after it is explicitly
        /// set.
        /// </summary>
        public bool Win32 { get; set; } 
        public DataPlugin()
        {
            // A new plugin is not marked Win32 unless a caller sets it.
            Win32 = false;
        }
    }
}
