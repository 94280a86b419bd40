/*
 * Export-job proxy: adds to the generic IProxy calls a way to record an ExportItems entry under a
 * job ID.
 */
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public interface IDataExportJobApi : IProxy<global::PrinoVex.Forensic.DataProvider.Model.Case.DataExportJob>
    {
        Task<global::PrinoVex.Forensic.DataProvider.Model.Case.ExportItems> InsertItemsToExportTrackerRepoAsync(long JobID, global::PrinoVex.Forensic.DataProvider.Model.Case.ExportItems Item);

        /// <summary>
        /// This is the blocking twin of the call above. It takes the same parameters and returns
        /// the ExportItems directly instead of wrapped in a Task.
        /// </summary>
        global::PrinoVex.Forensic.DataProvider.Model.Case.ExportItems InsertItemsToExportTrackerRepo(long JobID, global::PrinoVex.Forensic.DataProvider.Model.Case.ExportItems Item);

    }
}
