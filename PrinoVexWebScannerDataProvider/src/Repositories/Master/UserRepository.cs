/*
 * Repository for the Model.Master User type, not the Resource User, whose contexts come from
 * ScannerMasterBaseRepository on the given file.
 */
using PrinoVex.Web.ScannerDataProvider.Model.Master;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Master
{
    public class UserRepository : ScannerMasterBaseRepository<User>, IUserRepository
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserRepository(string DatabaseFilePath) : base(DatabaseFilePath)
        {
        }
    }
}
