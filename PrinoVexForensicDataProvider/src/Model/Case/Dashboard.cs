/*
 * Dashboard entity mapped to the Dashboard table, with a default flag, a GadgetSequence list of
 * long values and a Gadgets collection. DashboardConfiguration is applied in
 * CaseDataProvider.OnModelCreating.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("Dashboard")]
    public class Dashboard : BaseEntity
    {
        public bool IsDefault { get; set; }
        public List<long> GadgetSequence { get; set; }
        public IList<Gadget> Gadgets { get; set; }
    }
    partial class DashboardConfiguration : IEntityTypeConfiguration<Dashboard>
    {
        public DashboardConfiguration()
        {
        }
    }
}
