/*
 * Defines the project entity stored in table E_Project, together with the settings objects it
 * carries. A Project holds a required activation key and mode, an optional license plan, and a
 * required ProjectSettings. ProjectSettings in turn holds an IndexSetting and an SMTP block. Only
 * ProjectSettings sets defaults when constructed; the other classes start with null strings, zero
 * numbers and false.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    [Table("E_Project")]
    public class Project : BaseEntity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string activationKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string licensePlan;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProjectMode projectMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProjectSettings projectSettings;

        public Project() : base() { }

        [Required]
        public string ActivationKey { get => activationKey; set => activationKey = value; }

        public string LicensePlan { get => licensePlan; set => licensePlan = value; }

        /// <summary>
        /// StringEnumConverter makes Newtonsoft write and read ProjectMode by its member name
        /// rather than its number.
        /// </summary>
        [Required]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectMode ProjectMode { get => projectMode; set => projectMode = value; }

        [Required]
        public ProjectSettings ProjectSettings { get => projectSettings; set => projectSettings = value; }
    }

    public partial class ProjectConfiguration : IEntityTypeConfiguration<Project>
    {
        public ProjectConfiguration() : base() { }
    }
    public class IndexSetting
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string directoryLocation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string contentLength;

        public IndexSetting() : base()
        {
        }

        public string DirectoryLocation { get => directoryLocation; set => directoryLocation = value; }

        /// <summary>
        /// The size is kept as text with a unit suffix, such as the default "1000mb" set by
        /// ProjectSettings, not as a number.
        /// </summary>
        public string ContentLength { get => contentLength; set => contentLength = value; }
    }
    public class ProjectSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IndexSetting indexSettings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool enableAuthentication;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int concurrentEvidences;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SMTP smtp;

        /// <summary>
        /// Sets the defaults: five concurrent evidences and an index setting with its content
        /// length and data folder. SMTP stays null and authentication stays off.
        /// </summary>
        public ProjectSettings() : base()
        {
            this.ConcurrentEvidences = 5;
            // IndexSettings must exist before its two members are assigned below, or those
            // assignments would throw a NullReferenceException.
            this.IndexSettings = new IndexSetting();
            this.IndexSettings.ContentLength = "1000mb";
            // GetParent of the assembly file gives its folder and .Parent goes one level up, so an
            // assembly at X:\App\bin\a.dll yields X:\App joined with the relative elasticsearch
            // data path.
            this.IndexSettings.DirectoryLocation = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).Parent.FullName, @"elasticsearch-7.16.2-windows-x86_64\elasticsearch-7.16.2\data");
        }


        public bool EnableAuthentication { get => enableAuthentication; set => enableAuthentication = value; }
        public int ConcurrentEvidences { get => concurrentEvidences; set => concurrentEvidences = value; }

        public SMTP SMTP { get => smtp; set => smtp = value; }
        public IndexSetting IndexSettings { get => indexSettings; set => indexSettings = value; }
    }

    public class SMTP
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string server;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int port;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string username;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string password;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string sender;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string senderName;

        public SMTP() : base() { }

        public string Server { get => server; set => server = value; }

        /// <summary>
        /// The port stays 0 unless set, because nothing here supplies a default.
        /// </summary>
        public int Port { get => port; set => port = value; }

        public string Username { get => username; set => username = value; }

        public string Password { get => password; set => password = value; }

        public string Sender { get => sender; set => sender = value; }

        public string SenderName { get => senderName; set => senderName = value; }
    }
}
