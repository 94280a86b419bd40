/*
 * Binds ActivityHistory to the generic master repository base; the empty constructor adds no
 * behavior.
 */
using PrinoVex.Forensic.DataProvider.Model.Master;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public class ActivityHistoryRepository : BaseMasterRepository<ActivityHistory>, IActivityHistoryRepository
    {
        public ActivityHistoryRepository()
        {
        }
    }
}
