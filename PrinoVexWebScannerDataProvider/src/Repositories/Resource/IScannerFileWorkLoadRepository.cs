/*
 * Bundles the workload file, workload folder, user and file repositories so one object reaches all
 * four.
 */
using System.Linq.Expressions;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource {
    public interface IScannerFileWorkLoadRepository{                
        IWorkLoadFileRepository        WorkLoadFileRepo { get; }
        IWorkLoadFolderRepository      WorkLoadFolderRepo { get; }
        IUserRepository                UserRepo { get; }
        IFileRepository                FileRepo { get; }
    }
}
