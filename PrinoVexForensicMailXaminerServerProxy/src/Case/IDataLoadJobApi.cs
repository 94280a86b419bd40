/*
 * Data-load-job proxy: creates or finds the load job for one evidence, by numeric ID or by name,
 * and updates one task within a job by both IDs.
 */
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public interface IDataLoadJobApi : IProxy<global::PrinoVex.Forensic.DataProvider.Model.Case.DataLoadJob>
    {
        Task<DataLoadJob> CreateDataloadJobForEvidence(long EvidenceID);

        Task<DataLoadJob> GetDataLoadJobByEvidence(long EvidenceID);

        Task<DataLoadJob> GetDataLoadJobByEvidenceName(string EvidenceName);

        Task<DataLoadTask> UpdateDataLoadTaskAsync(long DataloadJobID, long DataloadTaskID, DataLoadTask DataLoadTask);
    }
}
