/*
 * Declares three table-mapped entities built on BaseEntity: Gadget, Keyword and Report. A Gadget
 * has a GadgetType and links to a RuleGroup and to the Dashboard it belongs to. Report adds a user
 * name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("Gadget")]
    public class Gadget : BaseEntity
    {
        /// <summary>
        /// Newtonsoft writes this enum as its name rather than its number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public GadgetType GadgetType { get; set; }
        public PrinoVex.Forensic.Common.RuleGroup RuleGroup { get; set; }
        public Dashboard Dashboard { get; set; }
    }
    
    partial class DashboardGadgetConfiguration : Microsoft.EntityFrameworkCore.IEntityTypeConfiguration<Gadget>
    {
    }
    [Table("Keyword")]
    public class Keyword : BaseEntity
    {

    }
    [Table("Report")]
    public class Report : BaseEntity
    {
        public string UserName { get; set; }
    }
}
