using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    /// <summary>
    /// Report, export and load settings are held together as one row per entity.
    /// </summary>
    [Table("CaseSetting")]
    public class CaseSetting : BaseEntity
    {
        public ReportSetting ReportSettings { get; set; }
        public ExportSettings ExportSettings { get; set; }
        public LoadSettings LoadSettings { get; set; }
    }

    partial class CaseSettingsConfiguration : IEntityTypeConfiguration<CaseSetting>
    {
        public CaseSettingsConfiguration()
        {
        }
    }

    public class ReportSetting
    {
        public string FilePath { get; set; }
        public string FileBase64 { get; set; }
        public string Copyright { get; set; }
    }
}
