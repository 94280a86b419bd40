/*
 * Repository for DataLoadPlugin entities with no members of its own, so all behaviour comes from
 * BaseMasterRepository.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Master;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public class DataLoadPluginRepository : BaseMasterRepository<DataLoadPlugin>, IDataLoadPluginRepository
    {
        public DataLoadPluginRepository() : base()
        {
        }
    }
}
