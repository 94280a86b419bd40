/*
 * Partial EF Core type configuration for StandardFilter, with an empty public constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    partial class StandardFilterConfiguration : IEntityTypeConfiguration<StandardFilter>
    {
        public StandardFilterConfiguration()
        {
        }
    }
}
