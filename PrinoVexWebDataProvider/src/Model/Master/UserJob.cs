/*
 * Resource job record in the ResourceJob table whose summary starts with the six user workload
 * entries.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("ResourceJob")]
    public class UserJob : ResourceJob
    {
        public UserJob()
        {
            Summary = new WorkLoadSummaryDetails().InitializeUsersWorkloadSummary();
        }

    }
}
