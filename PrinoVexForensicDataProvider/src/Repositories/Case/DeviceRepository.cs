/*
 * Gives Device entities the shared case-context repository behaviour; its constructor only
 * forwards the context to the base class.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class DeviceRepository : BaseCaseContextRepository<Device>, IDeviceRepository
    {
        public DeviceRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    }

}
