using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    // The master repository's resource repositories, each on its kind's own database
    // ([domain]/Users/Users.db, Groups/Groups.db, ...).

    public partial class UserRepository
    {
        public UserRepository(string DomainName) : base(DomainName, DataProviderHelper.PrepareResourceDBParam<User>())
        {
        }
    }

    public partial class GroupRepository
    {
        public GroupRepository(string DomainName) : base(DomainName, DataProviderHelper.PrepareResourceDBParam<Group>())
        {
        }
    }

    public class SiteRepository : ResourceRepository<Site>, ISiteRepository
    {
        public SiteRepository(string DomainName) : base(DomainName, DataProviderHelper.PrepareResourceDBParam<Site>())
        {
        }
    }

    public class TeamRepository : ResourceRepository<Team>, ITeamRepository
    {
        public TeamRepository(string DomainName) : base(DomainName, DataProviderHelper.PrepareResourceDBParam<Team>())
        {
        }
    }
}
