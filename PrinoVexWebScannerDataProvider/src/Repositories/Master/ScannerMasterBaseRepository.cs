/*
 * Base class for master-database repositories. It keeps the file path given to the constructor and
 * overrides GetDbContext to build a new ScannerMasterDbContext on that path on each call.
 */
using Microsoft.EntityFrameworkCore;

using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Repositories;

using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Master
{
    public abstract class ScannerMasterBaseRepository<T> : BaseRepository<T>, IScannerMasterBaseRepository<T> where T : BaseEntity
    {
        /// <summary>
        /// Set once, in the constructor, so every context this repository creates opens the same
        /// database file.
        /// </summary>
        private readonly string DatabaseFilePath;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ScannerMasterBaseRepository(string DatabaseFilePath)
        {
            this.DatabaseFilePath = DatabaseFilePath;
        }

        // DbContext Factory Creator
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DbContext GetDbContext()
        {
            return new ScannerMasterDbContext(DatabaseFilePath);
        }
    }
}
