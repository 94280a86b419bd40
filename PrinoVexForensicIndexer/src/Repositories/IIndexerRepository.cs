/*
 * Single access point exposing eight typed repositories for mail, folders, calendar, files, chats,
 * calls, SMS and entity metadata as get-only properties.
 */
namespace PrinoVex.Forensic.Indexer.Repositories
{
    public interface IIndexerRepository
    {
        IEmailRepository EmailRepo { get; }
        IFolderRepository FolderRepo { get; }
        ICalendarRepository CalendarRepo { get; }
        IFileRepository FileRepo { get; }
        IChatRepository ChatRepo { get; }
        ICallRepository CallRepo { get; }
        ISmsRepository SmsRepo { get; }
        IEntityMetadataRepository EntityMetadataRepo { get; }
    }
}
