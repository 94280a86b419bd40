using PrinoVex.Web.FileSystem.DataProvider.Model;

namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    /// <summary>
    /// Allows control over the entire filesystem repository
    /// </summary>
    public interface IFileSystemRepository
    {
        /// <summary>
        /// Entry point that groups the file, folder and user repositories behind one object.
        /// </summary>
        IFileRepository FileRepo { get; }
        IFolderRepository FolderRepo { get; }
        IUserRepository UserRepo { get; }
    }


}
