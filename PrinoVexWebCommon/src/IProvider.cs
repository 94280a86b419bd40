using System.Collections.Generic;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Pages through what a provider lists: GetPageData gives the current page, HasNextPage says
    /// whether another follows (and moves to it).
    /// </summary>
    public interface IPageIterator<T> where T : ProviderItem
    {
        bool Initialize(ProviderQuery ProviderQuery);
        List<T> GetPageData();
        bool HasNextPage();
    }

    /// <summary>
    /// Reads and writes one kind of item, and the folders that hold them, for one user.
    /// </summary>
    public interface IProvider<T> where T : ProviderItem
    {
        string UserEmailID { get; }
        IAuthenticator Authenticator { get; }
        ProviderResourceContext ProviderResourceContext { get; }

        IProvider<T> SetAuthenticator(IAuthenticator Authenticator);
        IProvider<T> SetProviderResourceContext(ProviderResourceContext ProviderResourceContext);
        IProvider<T> Initialize();

        T Read(ProviderSelect ProviderSelect);
        IPageIterator<T> Read(ProviderQuery ProviderQuery);
        T Write(T Item);
        Dictionary<string, T> Write(List<T> Items);

        FolderItem ReadFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery);
        FolderItem WriteFolder(FolderItem Item);

        bool RefreshToken();
        Error Analyze();
        bool Close();
    }

    public interface IUserProvider<T> : IProvider<T> where T : ProviderItem
    {
        UserMetaData GetUserMetaData(T UserItem);
    }

    public interface IGroupProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ITeamProvider<T> : IProvider<T> where T : ProviderItem
    {
        bool CompleteMigrationMode(T TeamItem);
    }

    public interface ISiteProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface IEmailProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ICalendarProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface IContactProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    /// <summary>
    /// Documents are read and written in chunks as well as whole.
    /// </summary>
    public interface IDocumentProvider<T> : IProvider<T> where T : ProviderItem
    {
        bool ReadChunk(T DocumentItem, ref ChunkData ChunkData);
        bool WriteChunk(T DocumentItem, ref ChunkData ChunkData);
        List<FolderItem> GetDriveList();
    }

    public interface ICategoryProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ITaskProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface IGroupMemberProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ITeamMemberProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ITeamChannelProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ITeamChannelMessagesProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ISiteListItemProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    public interface ISiteListItemItemProvider<T> : IProvider<T> where T : ProviderItem
    {
    }

    /// <summary>
    /// A source master setting: which kind of master list it is and whether its aliases apply.
    /// </summary>
    public interface ISourceMaster
    {
        string MasterType { get; }
        bool AliasEnabled { get; }
        string AliasName { get; }
    }
}
