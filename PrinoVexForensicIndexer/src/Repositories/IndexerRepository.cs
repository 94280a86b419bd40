/*
 * Groups one repository per item kind for a single case. The constructor builds the email, folder,
 * calendar, file, chat, call, SMS and entity metadata repositories, each with the same settings
 * and case ID but its own index name. Callers reach them through the properties, whose setters are
 * private, so the set stays as it was built.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.IndexerParams;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public class IndexerRepository : IIndexerRepository
    {
        public IEmailRepository EmailRepo { get; private set; }
        public IFolderRepository FolderRepo { get; private set; }
        public ICalendarRepository CalendarRepo { get; private set; }
        public IFileRepository FileRepo { get; private set; }

        public IChatRepository ChatRepo { get; private set; }

        public ICallRepository CallRepo { get; private set; }

        public ISmsRepository SmsRepo { get; private set; }

        public IEntityMetadataRepository EntityMetadataRepo { get; private set; }

        public IndexerRepository(InitializeSettings InitializeSettings, long caseId)
        {
            // Each index name is the string EnumExtension.GetEnumString returns for an IndexNames
            // value, so changing that string changes the index this repository uses.
            EmailRepo = new EmailRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.Mails));
            FolderRepo = new FolderRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.Folders));
            CalendarRepo = new CalendarRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.Calendars));
            FileRepo = new FileRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.Files));
            ChatRepo = new ChatRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.Chat));
            CallRepo = new CallRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.Calls));
            SmsRepo = new SmsRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.SMS));
            EntityMetadataRepo = new EntityMetadataRepository(InitializeSettings, caseId, EnumExtension.GetEnumString(IndexNames.EntityMetadata));
        }
    }
}
