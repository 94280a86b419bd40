using PrinoVex.Forensic.DataProvider.Repositories.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    /// <summary>
    /// Groups repositories over the export tracker store, separate from the master and per-case
    /// stores.
    /// </summary>
    public interface IExportTrackerRepository
    {
        #region Repositories
        /// <summary>
        /// The wrapper repo to perform database operations over the 'ExportItems' table present in "PrinovexExportTracker" database.
        /// </summary>
        IExportItemsRepository ExportItemsRepo { get; }
        #endregion
    }
}
