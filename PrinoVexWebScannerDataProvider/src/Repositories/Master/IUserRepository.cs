using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ScannerDataProvider.Model.Master;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Master
{
    /// <summary>
    /// A repository over one table of the scanner's master database.
    /// </summary>
    public interface IScannerMasterBaseRepository<T> : IBaseRepository<T> where T : BaseEntity
    {
    }

    /// <summary>
    /// The users of the scanner's master database, with whether each one's scan is done.
    /// </summary>
    public interface IUserRepository : IScannerMasterBaseRepository<User>
    {
    }
}
