/*
 * Pairs a user repository with a file repository behind one accessor.
 */
using System.Linq.Expressions;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource {
    public interface IScannerFileRepository {
        IUserRepository UserRepo { get; }
        IFileRepository FileRepo { get; }        
    }
}
