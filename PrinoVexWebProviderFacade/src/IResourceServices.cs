using System.Collections.Generic;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// What a facade hands the handler for one resource: the reads and writes of each workload's
    /// provider (the public members of ResourceServices).
    /// </summary>
    public interface IResourceServices
    {
        string ResourceID { get; }
        IAuthenticator Authenticator { get; }

        IResourceServices Initialize(IAuthenticator Authenticator, ProviderResourceContext ProviderResourceContext);
        void SetEmailAuthenticator(IAuthenticator Authenticator);
        EmailItem ReadEmail(ProviderSelect ProviderSelect);
        IPageIterator<EmailItem> ReadEmails(ProviderQuery ProviderQuery);
        EmailItem Write(EmailItem EmailItem);
        Dictionary<string, EmailItem> Write(List<EmailItem> EmailItems);
        FolderItem ReadEmailFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadEmailFolder(ProviderQuery ProviderQuery);
        FolderItem WriteEmailFolder(FolderItem FolderItem);
        bool CloseEmailProvider();
        Error AnalyzeEmailProvider();
        void SetDocumentAuthenticator(IAuthenticator Authenticator);
        DocumentItem ReadDocument(ProviderSelect ProviderSelect);
        IPageIterator<DocumentItem> ReadDocuments(ProviderQuery ProviderQuery);
        DocumentItem Write(DocumentItem DocumentItem);
        Dictionary<string, DocumentItem> Write(List<DocumentItem> DocumentItems);
        FolderItem ReadDocumentFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadDocumentFolder(ProviderQuery ProviderQuery);
        FolderItem WriteDocumentFolder(FolderItem FolderItem);
        bool WriteDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData);
        bool ReadDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData);
        bool CloseDocumentProvider();
        Error AnalyzeDocumentProvider();
        void SetCalendarAuthenticator(IAuthenticator Authenticator);
        CalendarItem ReadCalendar(ProviderSelect ProviderSelect);
        IPageIterator<CalendarItem> ReadCalendars(ProviderQuery ProviderQuery);
        CalendarItem Write(CalendarItem CalendarItem);
        FolderItem ReadCalendarFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadCalendarFolder(ProviderQuery ProviderQuery);
        FolderItem WriteCalendarFolder(FolderItem FolderItem);
        bool CloseCalendarProvider();
        Error AnalyzeCalendarProvider();
        void SetContactAuthenticator(IAuthenticator Authenticator);
        ContactItem ReadContact(ProviderSelect ProviderSelect);
        IPageIterator<ContactItem> ReadContact(ProviderQuery ProviderQuery);
        ContactItem Write(ContactItem ContactItem);
        Dictionary<string, ContactItem> Write(List<ContactItem> ContactItems);
        FolderItem ReadContactFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadContactFolder(ProviderQuery ProviderQuery);
        FolderItem WriteContactFolder(FolderItem FolderItem);
        bool CloseContactProvider();
        Error AnalyzeContactProvider();
        void SetCategoryAuthenticator(IAuthenticator Authenticator);
        CategoryItem ReadCategory(ProviderSelect ProviderSelect);
        IPageIterator<CategoryItem> ReadCategory(ProviderQuery ProviderQuery);
        CategoryItem Write(CategoryItem CategoryItem);
        bool CloseCategoryProvider();
        Error AnalyzeCategoryProvider();
        void SetTaskAuthenticator(IAuthenticator Authenticator);
        TaskItem ReadTask(ProviderSelect ProviderSelect);
        IPageIterator<TaskItem> ReadTasks(ProviderQuery ProviderQuery);
        TaskItem Write(TaskItem TaskItem);
        Dictionary<string, TaskItem> Write(List<TaskItem> TaskItem);
        FolderItem ReadTaskFolder(ProviderSelect ProviderSelect);
        IPageIterator<FolderItem> ReadTaskFolder(ProviderQuery ProviderQuery);
        FolderItem WriteTaskFolder(FolderItem FolderItem);
        bool CloseTaskProvider();
        Error AnalyzeTaskProvider();
        void SetGroupMemberAuthenticator(IAuthenticator Authenticator);
        GroupMemberItem ReadGroupMember(ProviderSelect ProviderSelect);
        IPageIterator<GroupMemberItem> ReadGroupMembers(ProviderQuery ProviderQuery);
        GroupMemberItem WriteGroupMember(GroupMemberItem GroupMemberItem);
        bool CloseGroupMemberProvider();
        Error AnalyzeGroupMemberProvider();
        void SetTeamMemberAuthenticator(IAuthenticator Authenticator);
        IPageIterator<TeamMemberItem> ReadTeamMembers(ProviderQuery ProviderQuery);
        TeamMemberItem WriteTeamMember(TeamMemberItem TeamMemberItem);
        bool CloseTeamMemberProvider();
        Error AnalyzeTeamMemberProvider();
        void SetTeamChannelAuthenticator(IAuthenticator Authenticator);
        IPageIterator<TeamChannelItem> ReadTeamChannels(ProviderQuery ProviderQuery);
        TeamChannelItem ReadTeamChannel(ProviderSelect ProviderSelect);
        TeamChannelItem WriteTeamChannel(TeamChannelItem ChannelItem);
        bool CloseTeamChannelProvider();
        Error AnalyzeTeamChannelMemberProvider();
        void SetTeamChannelMessagesAuthenticator(IAuthenticator Authenticator);
        IPageIterator<TeamChannelMessagesItem> ReadTeamChannelMessages(ProviderQuery ProviderQuery);
        TeamChannelMessagesItem ReadTeamChannelMessage(ProviderSelect ProviderSelect);
        TeamChannelMessagesItem WriteTeamChannelMessage(TeamChannelMessagesItem ChannelMessagesItem);
        bool CloseTeamChannelMessageProvider();
        void SetSiteListItemAuthenticator(IAuthenticator Authenticator);
        IPageIterator<SiteListItem> ReadSiteListItem(ProviderQuery ProviderQuery);
        SiteListItem ReadSiteListItem(ProviderSelect ProviderSelect);
        SiteListItem WriteSiteListItem(SiteListItem SiteListItem);
        bool CloseSiteListItemProvider();
        Error AnalyzeSiteListItemProvider();
        void SetSiteGenericListItemAuthenticator(IAuthenticator Authenticator);
        IPageIterator<SiteListItemItem> ReadSiteGenericListItem(ProviderQuery ProviderQuery);
        SiteListItemItem ReadSiteGenericListItem(ProviderSelect ProviderSelect);
        SiteListItemItem WriteSiteGenericListItem(SiteListItemItem SiteListItemItem);
        bool CloseSiteGenericListItemProvider();
        Error AnalyzeSiteGenericListItemProvider();
    }
}
