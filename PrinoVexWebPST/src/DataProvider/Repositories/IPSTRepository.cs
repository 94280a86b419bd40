/*
 * Groups the four repositories so a provider reaches files, folders, users and PST files through
 * one object.
 */
namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public interface IPSTRepository
    {
        IFileRepository FileRepo { get; }
        IFolderRepository FolderRepo { get; }
        IUserRepository UserRepo { get; }
        IPSTFileRepository PSTFileRepo { get; }
    }
}
