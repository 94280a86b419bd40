/*
 * Declares a partial Entity Framework configuration for the Resource User type; this part only
 * supplies a parameterless constructor that does nothing.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    partial class UserConfiguration : IEntityTypeConfiguration<User>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserConfiguration()
        {
        }
    }
}
