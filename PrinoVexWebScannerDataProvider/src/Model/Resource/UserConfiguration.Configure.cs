using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    partial class UserConfiguration
    {
        /// <summary>
        /// The user's list of source files is kept in its row as one JSON column.
        /// </summary>
        public virtual void Configure(EntityTypeBuilder<User> modelBuilder)
        {
            modelBuilder.Property(x => x.SourceFiles).HasConversion(v => JsonConvert.SerializeObject(v), v => JsonConvert.DeserializeObject<SourceFiles>(v));
        }
    }
}
