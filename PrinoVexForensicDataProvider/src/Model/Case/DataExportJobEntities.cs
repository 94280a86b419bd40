/*
 * Defines the stored record of a data export job and the plain settings objects it carries.
 * DataExportJob extends DataJob with a destination, a format, outcome counters, a plugin
 * identifier, node selections and settings. Its [Table] attribute maps it to the DataExportJob
 * table for Entity Framework Core. ExportSettings groups general options, naming conventions,
 * duplicate exclusion and format-specific settings as nested property bags that have no behavior
 * of their own.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using PrinoVex.Forensic.Common;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("DataExportJob")]
    public class DataExportJob : DataJob
    {
        public string ExportPath { get; set; }
        public string ExportFormat { get; set; }
        public string Note { get; set; }
        public long SuccessCount { get; set; }
        public long FailedCount { get; set; }

        public long ItemCount { get; set; }

        public long ExcludeDuplicateCount { get; set; }

        public long ExcludePrivilegedCount { get; set; }

        public long ExcludeNonSupportedCount { get; set; }

        public string WorkloadjobInformation { get; set; }

        /// <summary>
        /// On a long, [Required] adds no check beyond the type, since a value type always holds a
        /// value and zero is accepted.
        /// </summary>
        [Required]
        public long DataExportPluginID { get; set; }
        
        [Required]
        public ExportSettings ExportSettings { get; set; }

        public RuleGroup RuleGroup { get; set; }

        /// <summary>
        /// Nullable so a job can record no workload type, and it starts as null rather than as the
        /// enum's default member.
        /// </summary>
        public WorkloadType? WorkloadType { get; set; } = null;

        public ExportMode ExportMode { get; set; }

        public List<NodeDetails> Nodes { get; set; }

        public SearchQuery SearchQuery { get; set; }




    }

    internal partial class DataExportJobConfiguration : IEntityTypeConfiguration<DataExportJob>
    {

    }

    /// <summary>
    /// Each entry identifies a node by string ID and type, plus an evidence identifier, all kept as
    /// unvalidated strings.
    /// </summary>
    public class NodeDetails
    {
        public string ID { get; set; }
        public string Type { get; set; }

        public string EvidenceID { get; set; }
    }

    public class ExportSettings
    {
        public GeneralSetting GeneralSetting { get; set; }
        public NamingConvention NamingConvention { get; set; }
        public ExcludeDuplicateParams ExcludeDuplicateParams { get; set; }
        public PSTSettings PSTSettings { get; set; }
        public DefaultHeaderProperties HeaderProperties { get; set; }
        public PDFSettings PDFSettings { get; set; }
        public NamingConventionList NamingConventionPropertyList { get; set; }

    }

    public class GeneralSetting
    {
        public bool MaintainHierarchy { get; set; }
        public bool ExcludeDuplicate { get; set; }
        public bool ExportAsSource { get; set; }
        public long PSTSplitSize { get; set; }
        public long CSVSplitSize { get; set; }
        public string PSTFileName { get; set; }
        public string CSVFileName { get; set; }
    }

    public class NamingConvention
    {
        public NamingConventionProperties Email { get; set; }
        public NamingConventionProperties Calendar { get; set; }
        public NamingConventionProperties LooseFiles { get; set; }
    }

    /// <summary>
    /// Covers the same three categories as NamingConvention, but each holds a list of property
    /// entries instead of a single object.
    /// </summary>
    public class NamingConventionList
    {
        public List<NamingConventionProperty> Email { get; set; }
        public List<NamingConventionProperty> Calendar { get; set; }
        public List<NamingConventionProperty> LooseFiles { get; set; }
    }
}
