/*
 * Repository for DataExportPlugin entities that adds nothing to BaseMasterRepository, so every
 * query and write comes from the base.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Master;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public class DataExportPluginRepository : BaseMasterRepository<DataExportPlugin>, IDataExportPluginRepository
    {

        public DataExportPluginRepository() : base()
        {
        }

    }

}
