/*
 * Routes mail, document, calendar, contact, category, task, group member, team member, team
 * channel, channel message and site list operations to one pluggable provider per kind of item, so
 * callers work through a single object instead of thirteen. Each provider is first chosen with its
 * SetXProvider call, which builds it through its parameterless constructor. Initialize then hands
 * the shared authenticator and resource context to every provider that was chosen and initializes
 * it. After that the per-kind methods forward reads, writes, folder and chunk operations, Close
 * and Analyze straight to the matching provider. Many read methods first stamp a field-name list
 * held in this class onto the caller's select or query object.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Web.Common;
namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// Every provider slot starts null. Initialize skips any kind whose provider was never set, and
    /// calling a forwarding or SetXAuthenticator method for that kind then dereferences null and
    /// throws NullReferenceException.
    /// </summary>
    public abstract class ResourceServices : IResourceServices
    {
        /// <summary>
        /// Assigned only inside Initialize, from the authenticator's UserEmailID, so it stays null
        /// until Initialize has run.
        /// </summary>
        public string ResourceID { get; private set; }
        /// <summary>
        /// Holds the authenticator last passed to Initialize. The per-kind SetXAuthenticator
        /// methods change only that provider's own authenticator, never this property or
        /// ResourceID.
        /// </summary>
        public IAuthenticator Authenticator { get; private set; }
        /// <summary>
        /// The provider slots have no access modifier, so they are private. Outside code fills them
        /// only through the generic setters and reaches them only through the forwarding methods.
        /// </summary>
        IEmailProvider<EmailItem> EmailProviderInstance { get; set; }
        IDocumentProvider<DocumentItem> DocumentProviderInstance { get; set; }
        ICalendarProvider<CalendarItem> CalendarProviderInstance { get; set; }
        IContactProvider<ContactItem> ContactProviderInstance { get; set; }
        ICategoryProvider<CategoryItem> CategoryProviderInstance { get; set; }
        ITaskProvider<TaskItem> TaskProviderInstance { get; set; }
        IGroupMemberProvider<GroupMemberItem> GroupMemberProviderInstance { get; set; }
        ITeamMemberProvider<TeamMemberItem> TeamMemberProviderInstance { get; set; }
        ITeamChannelProvider<TeamChannelItem> TeamChannelProviderInstance { get; set; }
        ITeamChannelMessagesProvider<TeamChannelMessagesItem> TeamChannelMessagesProviderInstance { get; set; }
        ISiteProvider<SiteItem> SiteProviderInstance { get; set; }
        ISiteListItemProvider<SiteListItem> SiteListItemProviderInstance { get; set; }
        ISiteListItemItemProvider<SiteListItemItem> SiteGenericListItemProviderInstance { get; set; }

        /// <summary>
        /// The new() constraint lets this build the provider with its parameterless constructor,
        /// and any earlier email provider is dropped along with its state. Call it before
        /// Initialize: a provider set afterwards gets no authenticator, context or Initialize call
        /// from this class.
        /// </summary>
        public void SetEmailProvider<TMailProvider>() where TMailProvider : IEmailProvider<EmailItem>, new()
        {
            EmailProviderInstance = new TMailProvider();
        }

        /// <summary>
        /// The type argument fixes the concrete document provider at compile time. Choosing a
        /// different type later simply replaces the slot.
        /// </summary>
        public void SetDocumentProvider<TDocumentProvider>() where TDocumentProvider : IDocumentProvider<DocumentItem>, new()
        {
            DocumentProviderInstance = new TDocumentProvider();
        }

        public void SetCalendarProvider<TCalendarProvider>() where TCalendarProvider : ICalendarProvider<CalendarItem>, new()
        {
            CalendarProviderInstance = new TCalendarProvider();
        }

        public void SetContactProvider<TContactProvider>() where TContactProvider : IContactProvider<ContactItem>, new()
        {
            ContactProviderInstance = new TContactProvider();
        }

        public void SetCategoryProvider<TCategoryProvider>() where TCategoryProvider : ICategoryProvider<CategoryItem>, new()
        {
            CategoryProviderInstance = new TCategoryProvider();
        }

        public void SetTaskProvider<TTaskProvider>() where TTaskProvider : ITaskProvider<TaskItem>, new()
        {
            TaskProviderInstance = new TTaskProvider();
        }
        /// <summary>
        /// Group members, team members, channels, messages and the three site kinds below use the
        /// same setter pattern, each writing only its own slot.
        /// </summary>
        public void SetGroupMemberProvider<TGroupMemberProvider>() where TGroupMemberProvider : IGroupMemberProvider<GroupMemberItem>, new()
        {
            GroupMemberProviderInstance = new TGroupMemberProvider();
        }
        public void SetTeamMemberProvider<TTeamMemberProvider>() where TTeamMemberProvider : ITeamMemberProvider<TeamMemberItem>, new()
        {
            TeamMemberProviderInstance = new TTeamMemberProvider();
        }
        public void SetTeamChannelProvider<TTeamChannelProvider>() where TTeamChannelProvider : ITeamChannelProvider<TeamChannelItem>, new()
        {
            TeamChannelProviderInstance = new TTeamChannelProvider();
        }
        public void SetTeamChannelMessagesProvider<TTeamChannelMessagesProvider>() where TTeamChannelMessagesProvider : ITeamChannelMessagesProvider<TeamChannelMessagesItem>, new()
        {
            TeamChannelMessagesProviderInstance = new TTeamChannelMessagesProvider();
        }
        public void SetSiteProvider<TSiteProvider>() where TSiteProvider : ISiteProvider<SiteItem>, new()
        {
            SiteProviderInstance = new TSiteProvider();
        }
        public void SetSiteListItemProvider<TSiteListItemProvider>() where TSiteListItemProvider : ISiteListItemProvider<SiteListItem>, new()
        {
            SiteListItemProviderInstance = new TSiteListItemProvider();
        }
        /// <summary>
        /// Fills the slot that the SiteGenericListItem methods near the end of the class forward
        /// to. The provider interface is ISiteListItemItemProvider.
        /// </summary>
        public void SetSiteGenericListItemProvider<TSiteListItemItemProvider>() where TSiteListItemItemProvider : ISiteListItemItemProvider<SiteListItemItem>, new()
        {
            SiteGenericListItemProviderInstance = new TSiteListItemItemProvider();
        }

        /// <summary>
        /// Configures every provider that has been set, in a fixed order from email through site
        /// generic list items, and returns this instance so a call can follow directly. The
        /// parameters share their names with a property and a type, so this.Authenticator is needed
        /// to reach the property.
        /// </summary>
        public virtual IResourceServices Initialize(IAuthenticator Authenticator, ProviderResourceContext ProviderResourceContext)
        {
            // Stored first so that ResourceID and the provider blocks below see the new
            // authenticator. A null argument makes the next line throw NullReferenceException
            // before any provider is touched.
            this.Authenticator = Authenticator;
            // Copies the authenticator's UserEmailID at this moment. A later SetXAuthenticator
            // call on one kind does not change ResourceID.
            ResourceID = Authenticator.UserEmailID;
            // Because of this null check, a subclass can wire up only some kinds, and unset
            // providers are passed over without error.
            if (EmailProviderInstance != null)
            {
                // An authenticator the provider already has is kept; for example, one given
                // through SetEmailAuthenticator before Initialize survives. Only a provider with
                // none receives the shared one.
                if (EmailProviderInstance.Authenticator == null)
                {
                    EmailProviderInstance.SetAuthenticator(Authenticator);
                }
                // The context is replaced on every call, unlike the authenticator. It is set
                // before the provider's Initialize so that both are in place when the provider
                // initializes.
                EmailProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                // Runs last for this provider. If it throws, every provider handled later in this
                // method is left without context or initialization.
                EmailProviderInstance.Initialize();
            }
            // Each block below repeats the same three steps in the same order: fill the
            // authenticator only if it is missing, set the context, then initialize.
            if (DocumentProviderInstance != null)
            {
                if (DocumentProviderInstance.Authenticator == null)
                {
                    DocumentProviderInstance.SetAuthenticator(Authenticator);
                }
                DocumentProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                DocumentProviderInstance.Initialize();
            }
            if (CalendarProviderInstance != null)
            {
                if (CalendarProviderInstance.Authenticator == null)
                {
                    CalendarProviderInstance.SetAuthenticator(Authenticator);
                }
                CalendarProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                CalendarProviderInstance.Initialize();
            }
            if (ContactProviderInstance != null)
            {
                if (ContactProviderInstance.Authenticator == null)
                {
                    ContactProviderInstance.SetAuthenticator(Authenticator);
                }
                ContactProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                ContactProviderInstance.Initialize();
            }

            if (CategoryProviderInstance != null)
            {
                if (CategoryProviderInstance.Authenticator == null)
                {
                    CategoryProviderInstance.SetAuthenticator(Authenticator);
                }
                CategoryProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                CategoryProviderInstance.Initialize();
            }

            if (TaskProviderInstance != null)
            {
                if (TaskProviderInstance.Authenticator == null)
                {
                    TaskProviderInstance.SetAuthenticator(Authenticator);
                }
                TaskProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                TaskProviderInstance.Initialize();
            }

            if (GroupMemberProviderInstance != null)
            {
                if (GroupMemberProviderInstance.Authenticator == null)
                {
                    GroupMemberProviderInstance.SetAuthenticator(Authenticator);
                }
                GroupMemberProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                GroupMemberProviderInstance.Initialize();
            }

            if (TeamMemberProviderInstance != null)
            {
                if (TeamMemberProviderInstance.Authenticator == null)
                {
                    TeamMemberProviderInstance.SetAuthenticator(Authenticator);
                }
                TeamMemberProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                TeamMemberProviderInstance.Initialize();
            }

            if (TeamChannelProviderInstance != null)
            {
                if (TeamChannelProviderInstance.Authenticator == null)
                {
                    TeamChannelProviderInstance.SetAuthenticator(Authenticator);
                }
                TeamChannelProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                TeamChannelProviderInstance.Initialize();
            }

            if (TeamChannelMessagesProviderInstance != null)
            {
                if (TeamChannelMessagesProviderInstance.Authenticator == null)
                {
                    TeamChannelMessagesProviderInstance.SetAuthenticator(Authenticator);
                }
                TeamChannelMessagesProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                TeamChannelMessagesProviderInstance.Initialize();
            }

            if (SiteProviderInstance != null)
            {
                if (SiteProviderInstance.Authenticator == null)
                {
                    SiteProviderInstance.SetAuthenticator(Authenticator);
                }
                SiteProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                SiteProviderInstance.Initialize();
            }

            if (SiteListItemProviderInstance != null)
            {
                if (SiteListItemProviderInstance.Authenticator == null)
                {
                    SiteListItemProviderInstance.SetAuthenticator(Authenticator);
                }
                SiteListItemProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                SiteListItemProviderInstance.Initialize();
            }

            if (SiteGenericListItemProviderInstance != null)
            {
                if (SiteGenericListItemProviderInstance.Authenticator == null)
                {
                    SiteGenericListItemProviderInstance.SetAuthenticator(Authenticator);
                }
                SiteGenericListItemProviderInstance.SetProviderResourceContext(ProviderResourceContext);
                SiteGenericListItemProviderInstance.Initialize();
            }
            // The same instance comes back, typed as the interface.
            return this;
        }

        #region email

        /// <summary>
        /// The identity-level email list: identifiers, remote path, subject and date, without body,
        /// attachment or header. It is settable, so it can be swapped at run time.
        /// </summary>
        public string[] EmailIdSelectionFields { get; set; } = new string[] { "InternetMessageId", "ItemId", "RemotePath", "Subject", "DateTime" };
        /// <summary>
        /// The full email list. Reads assign this array reference itself to the caller's object, so
        /// replacing the property changes what every later email read asks for.
        /// </summary>
        public string[] EmailSelectionFields { get; set; } = new string[] { "InternetMessageId", "ItemId", "RemotePath", "Subject", "DateTime", "Body", "Attachment", "Header" };

        /// <summary>
        /// Replaces only the email provider's authenticator. Called before Initialize, the value
        /// survives, because Initialize fills only a missing authenticator; called after, it
        /// overrides the shared one for email alone.
        /// </summary>
        public void SetEmailAuthenticator(IAuthenticator Authenticator)
        {
            EmailProviderInstance.SetAuthenticator(Authenticator);
        }

        /// <summary>
        /// Any fields the caller chose are discarded: the caller's select object leaves this call
        /// holding EmailSelectionFields.
        /// </summary>
        public EmailItem ReadEmail(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = EmailSelectionFields;
            return EmailProviderInstance.Read(ProviderSelect);
        }

        /// <summary>
        /// The provider's page iterator is returned unchanged, so paging behavior is entirely the
        /// provider's.
        /// </summary>
        public IPageIterator<EmailItem> ReadEmails(ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = EmailSelectionFields;

            return EmailProviderInstance.Read(ProviderQuery);
        }

        /// <summary>
        /// The Write overloads differ only in item type. The compiler picks the email, document,
        /// calendar, contact, category or task provider from the argument's static type.
        /// </summary>
        public EmailItem Write(EmailItem EmailItem)
        {
            return EmailProviderInstance.Write(EmailItem);
        }

        /// <summary>
        /// Batch write. The provider builds the returned dictionary, and this class does not
        /// inspect it.
        /// </summary>
        public Dictionary<string, EmailItem> Write(List<EmailItem> EmailItems)
        {
            return EmailProviderInstance.Write(EmailItems);
        }

        /// <summary>
        /// A single-folder read passes the select through as given, with no field list applied.
        /// </summary>
        public FolderItem ReadEmailFolder(ProviderSelect ProviderSelect)
        {
            return EmailProviderInstance.ReadFolder(ProviderSelect);
        }

        /// <summary>
        /// The folder query receives the same full email item list that item queries get.
        /// </summary>
        public IPageIterator<FolderItem> ReadEmailFolder(ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = EmailSelectionFields;
            return EmailProviderInstance.ReadFolder(ProviderQuery);
        }

        public FolderItem WriteEmailFolder(FolderItem FolderItem)
        {
            return EmailProviderInstance.WriteFolder(FolderItem);
        }

        /// <summary>
        /// Close and Analyze forward directly. This class keeps no closed flag, so later calls on
        /// the same kind still reach the provider.
        /// </summary>
        public bool CloseEmailProvider()
        {
            return EmailProviderInstance.Close();
        }
        public Error AnalyzeEmailProvider()
        {
            return EmailProviderInstance.Analyze();
        }
        #endregion

        #region Document

        /// <summary>
        /// Identity-level document list, holding ItemId alone.
        /// </summary>
        public string[] DocumentIdSelectionFields { get; set; } = new string[] { "ItemId" };
        /// <summary>
        /// The full document list covers the name, three size variants, chunk read size and count,
        /// dates, folder flags and MIME type. Single reads and queries both apply it.
        /// </summary>
        public string[] DocumentSelectionFields { get; set; } = new string[] { "ItemId", "RemotePath", "Name", "ImplicitSize", "ExplicitSize", "PhysicalSize", "ChunkReadSize", "ChunkCount", "CreationDate", "ModificationDate", "IsFolder", "HasChildren", "MimeType" };

        public void SetDocumentAuthenticator(IAuthenticator Authenticator)
        {
            DocumentProviderInstance.SetAuthenticator(Authenticator);
        }

        public DocumentItem ReadDocument(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = DocumentSelectionFields;
            // The select now carries DocumentSelectionFields. Callers that reuse the object see
            // that list afterwards.
            return DocumentProviderInstance.Read(ProviderSelect);
        }

        public IPageIterator<DocumentItem> ReadDocuments(ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = DocumentSelectionFields;
            return DocumentProviderInstance.Read(ProviderQuery);
        }

        public DocumentItem Write(DocumentItem DocumentItem)
        {
            return DocumentProviderInstance.Write(DocumentItem);
        }

        public Dictionary<string, DocumentItem> Write(List<DocumentItem> DocumentItems)
        {
            return DocumentProviderInstance.Write(DocumentItems);
        }

        /// <summary>
        /// Like the email folder read, this passes the select through with whatever fields it
        /// already holds.
        /// </summary>
        public FolderItem ReadDocumentFolder(ProviderSelect ProviderSelect)
        {
            return DocumentProviderInstance.ReadFolder(ProviderSelect);
        }

        public IPageIterator<FolderItem> ReadDocumentFolder(ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = DocumentSelectionFields;
            return DocumentProviderInstance.ReadFolder(ProviderQuery);
        }

        public FolderItem WriteDocumentFolder(FolderItem FolderItem)
        {
            return DocumentProviderInstance.WriteFolder(FolderItem);
        }

        /// <summary>
        /// ChunkData is passed by ref, so the provider may replace the caller's variable itself,
        /// not only change its contents. The bool result comes straight from the provider.
        /// </summary>
        public bool WriteDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            return DocumentProviderInstance.WriteChunk(DocumentItem, ref ChunkData);
        }

        /// <summary>
        /// Same ref contract as the write: whatever the provider leaves in the variable is what the
        /// caller holds after return.
        /// </summary>
        public bool ReadDocumentChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            return DocumentProviderInstance.ReadChunk(DocumentItem, ref ChunkData);
        }

        public bool CloseDocumentProvider()
        {
            return DocumentProviderInstance.Close();
        }
        public Error AnalyzeDocumentProvider()
        {
            return DocumentProviderInstance.Analyze();
        }
        #endregion

        #region Calendar

        public string[] CalendarIdSelectionFields { get; set; } = new string[] { "ItemId" };
        /// <summary>
        /// The full calendar list, covering recurrence, start and end times, location, body and
        /// attachment. Only the single-item read applies it.
        /// </summary>
        public string[] CalendarSelectionFields { get; set; } = new string[] { "ItemId", "RemotePath", "Subject", "IsRecurring", "StartDateTime", "EndDatetime", "Location", "Body", "Attachment" };

        public void SetCalendarAuthenticator(IAuthenticator Authenticator)
        {
            CalendarProviderInstance.SetAuthenticator(Authenticator);
        }

        public CalendarItem ReadCalendar(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = CalendarSelectionFields;
            return CalendarProviderInstance.Read(ProviderSelect);
        }

        public IPageIterator<CalendarItem> ReadCalendars(ProviderQuery ProviderQuery)
        {
            // Unlike most other item queries here, this one leaves SelectFields as the caller set
            // it before forwarding.
            return CalendarProviderInstance.Read(ProviderQuery);
        }

        public CalendarItem Write(CalendarItem CalendarItem)
        {
            return CalendarProviderInstance.Write(CalendarItem);
        }

        public FolderItem ReadCalendarFolder(ProviderSelect ProviderSelect)
        {
            return CalendarProviderInstance.ReadFolder(ProviderSelect);
        }

        /// <summary>
        /// Calendar folder reads, both select and query, pass through without a field list applied.
        /// </summary>
        public IPageIterator<FolderItem> ReadCalendarFolder(ProviderQuery ProviderQuery)
        {
            return CalendarProviderInstance.ReadFolder(ProviderQuery);
        }

        public FolderItem WriteCalendarFolder(FolderItem FolderItem)
        {
            return CalendarProviderInstance.WriteFolder(FolderItem);
        }

        public bool CloseCalendarProvider()
        {
            return CalendarProviderInstance.Close();
        }
        public Error AnalyzeCalendarProvider()
        {
            return CalendarProviderInstance.Analyze();
        }
        #endregion

        #region Contact

        public string[] ContactIdSelectionFields { get; set; } = new string[] { "ItemId" };
        /// <summary>
        /// Twenty-four field names, each handed to the provider as an exact string, the slash in
        /// Country/Region included.
        /// </summary>
        public string[] ContactSelectionFields { get; set; } = new string[] { "ItemId", "RemotePath", "Subject", "FirstName", "MiddleName", "LastName", "EmailAddress", "HomeTelephone", "WorkTelephone", "Job", "Manager", "Department", "Company", "Street", "City", "State", "PostalCode", "Country/Region", "AssistantName", "JobTitle", "MobileTelephone", "Fax", "IMAddress", "Picture" };

        public void SetContactAuthenticator(IAuthenticator Authenticator)
        {
            ContactProviderInstance.SetAuthenticator(Authenticator);
        }

        public ContactItem ReadContact(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = ContactSelectionFields;
            return ContactProviderInstance.Read(ProviderSelect);
        }

        /// <summary>
        /// An overload by argument type: a ProviderQuery gives a page iterator of contacts, and a
        /// ProviderSelect gives a single contact.
        /// </summary>
        public IPageIterator<ContactItem> ReadContact(ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = ContactSelectionFields;
            return ContactProviderInstance.Read(ProviderQuery);
        }

        public ContactItem Write(ContactItem ContactItem)
        {
            return ContactProviderInstance.Write(ContactItem);
        }

        public Dictionary<string, ContactItem> Write(List<ContactItem> ContactItems)
        {
            return ContactProviderInstance.Write(ContactItems);
        }

        public FolderItem ReadContactFolder(ProviderSelect ProviderSelect)
        {
            return ContactProviderInstance.ReadFolder(ProviderSelect);
        }

        /// <summary>
        /// The contact folder query gets the contact item list, the same one item reads use.
        /// </summary>
        public IPageIterator<FolderItem> ReadContactFolder(ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = ContactSelectionFields;
            return ContactProviderInstance.ReadFolder(ProviderQuery);
        }

        public FolderItem WriteContactFolder(FolderItem FolderItem)
        {
            return ContactProviderInstance.WriteFolder(FolderItem);
        }

        public bool CloseContactProvider()
        {
            return ContactProviderInstance.Close();
        }
        public Error AnalyzeContactProvider()
        {
            return ContactProviderInstance.Analyze();
        }
        #endregion

        #region Category

        public string[] CategoryIdSelectionFields { get; set; } = new string[] { "ItemId" };
        /// <summary>
        /// Four category fields: identifier, display name, color and default flag.
        /// </summary>
        public string[] CategorySelectionFields { get; set; } = new string[] { "ItemId", "DisplayName", "Color", "IsDefault" };

        public void SetCategoryAuthenticator(IAuthenticator Authenticator)
        {
            CategoryProviderInstance.SetAuthenticator(Authenticator);
        }

        public CategoryItem ReadCategory(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = CategorySelectionFields;
            return CategoryProviderInstance.Read(ProviderSelect);
        }

        public IPageIterator<CategoryItem> ReadCategory(ProviderQuery ProviderQuery)
        {
            // Category queries keep the caller's SelectFields, while single category reads
            // overwrite them.
            return CategoryProviderInstance.Read(ProviderQuery);
        }

        public CategoryItem Write(CategoryItem CategoryItem)
        {
            return CategoryProviderInstance.Write(CategoryItem);
        }

        public bool CloseCategoryProvider()
        {
            return CategoryProviderInstance.Close();
        }
        public Error AnalyzeCategoryProvider()
        {
            return CategoryProviderInstance.Analyze();
        }
        #endregion

        #region Task

        public string[] TaskIdSelectionFields { get; set; } = new string[] { "ItemId" };
        /// <summary>
        /// The task list includes Attachments and CompletedDate, and both single and paged task
        /// reads apply it.
        /// </summary>
        public string[] TaskSelectionFields { get; set; } = new string[] { "ItemId", "RemotePath", "Subject", "Body", "Attachments", "CompletedDate" };

        public void SetTaskAuthenticator(IAuthenticator Authenticator)
        {
            TaskProviderInstance.SetAuthenticator(Authenticator);
        }

        public TaskItem ReadTask(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = TaskSelectionFields;
            return TaskProviderInstance.Read(ProviderSelect);
        }

        public IPageIterator<TaskItem> ReadTasks(ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = TaskSelectionFields;
            return TaskProviderInstance.Read(ProviderQuery);
        }

        public TaskItem Write(TaskItem TaskItem)
        {
            return TaskProviderInstance.Write(TaskItem);
        }

        /// <summary>
        /// Batch task write. It forwards the whole list in one provider call.
        /// </summary>
        public Dictionary<string, TaskItem> Write(List<TaskItem> TaskItem)
        {
            return TaskProviderInstance.Write(TaskItem);
        }

        public FolderItem ReadTaskFolder(ProviderSelect ProviderSelect)
        {
            return TaskProviderInstance.ReadFolder(ProviderSelect);
        }

        public IPageIterator<FolderItem> ReadTaskFolder(ProviderQuery ProviderQuery)
        {
            // Task folder queries are given the task item list.
            ProviderQuery.SelectFields = TaskSelectionFields;
            return TaskProviderInstance.ReadFolder(ProviderQuery);
        }

        public FolderItem WriteTaskFolder(FolderItem FolderItem)
        {
            return TaskProviderInstance.WriteFolder(FolderItem);
        }

        public bool CloseTaskProvider()
        {
            return TaskProviderInstance.Close();
        }
        public Error AnalyzeTaskProvider()
        {
            return TaskProviderInstance.Analyze();
        }
        #endregion

        #region GroupMember

        /// <summary>
        /// The group member Id list matches the full list below except that it has no Groups entry.
        /// </summary>
        public string[] GroupMemberIdSelectionFields { get; set; } = new string[] { "Surname", "Forename", "Title", "DisplayName", "PrimaryEmail", "MemberType", "FirstName", "LastName", "Office", "OfficePhone", "MobilePhone", "ManagerAddress", "StreetAddress", "City", "State", "ZipCode", "Country", "Alias", "City", "Name" };
        /// <summary>
        /// The full group member list adds Groups at the end.
        /// </summary>
        public string[] GroupMemberSelectionFields { get; set; } = new string[] { "Surname", "Forename", "Title", "DisplayName", "PrimaryEmail", "MemberType", "FirstName", "LastName", "Office", "OfficePhone", "MobilePhone", "ManagerAddress", "StreetAddress", "City", "State", "ZipCode", "Country", "Alias", "City", "Name", "Groups" };


        public void SetGroupMemberAuthenticator(IAuthenticator Authenticator)
        {
            GroupMemberProviderInstance.SetAuthenticator(Authenticator);
        }

        public GroupMemberItem ReadGroupMember(ProviderSelect ProviderSelect)
        {
            // Stamps GroupMemberIdSelectionFields onto the select, so the provider is asked for
            // every listed field except Groups.
            ProviderSelect.SelectFields = GroupMemberIdSelectionFields;
            return GroupMemberProviderInstance.Read(ProviderSelect);
        }

        public IPageIterator<GroupMemberItem> ReadGroupMembers(ProviderQuery ProviderQuery)
        {
            // Paged reads apply the same Id list as the single read above.
            ProviderQuery.SelectFields = GroupMemberIdSelectionFields;
            return GroupMemberProviderInstance.Read(ProviderQuery);
        }

        /// <summary>
        /// Group members are written through this named method rather than a Write overload.
        /// </summary>
        public GroupMemberItem WriteGroupMember(GroupMemberItem GroupMemberItem)
        {
            return GroupMemberProviderInstance.Write(GroupMemberItem);
        }

        public bool CloseGroupMemberProvider()
        {
            return GroupMemberProviderInstance.Close();
        }

        public Error AnalyzeGroupMemberProvider()
        {
            return GroupMemberProviderInstance.Analyze();
        }
        #endregion

        #region TeamMember
        /// <summary>
        /// The two team member lists hold the same six names, so a request built from either is
        /// identical.
        /// </summary>
        public string[] TeamMemberIdSelectionFields { get; set; } = new string[] { "User", "DisplayName", "Email", "WasGuest", "Picture", "Role" };
        public string[] TeamMemberSelectionFields { get; set; } = new string[] { "User", "DisplayName", "Email", "WasGuest", "Picture", "Role" };

        public void SetTeamMemberAuthenticator(IAuthenticator Authenticator)
        {
            TeamMemberProviderInstance.SetAuthenticator(Authenticator);
        }

        public IPageIterator<TeamMemberItem> ReadTeamMembers(ProviderQuery ProviderQuery)
        {
            // Team members are read only as pages, using the Id list; this class has no
            // single-member read.
            ProviderQuery.SelectFields = TeamMemberIdSelectionFields;
            return TeamMemberProviderInstance.Read(ProviderQuery);
        }

        public TeamMemberItem WriteTeamMember(TeamMemberItem TeamMemberItem)
        {
            return TeamMemberProviderInstance.Write(TeamMemberItem);
        }
        

        public bool CloseTeamMemberProvider()
        {
            return TeamMemberProviderInstance.Close();
        }

        public Error AnalyzeTeamMemberProvider()
        {
            return TeamMemberProviderInstance.Analyze();
        }
        #endregion

        #region TeamChannel
        /// <summary>
        /// The channel Id list omits Files, Folders and Messages, which appear only in the full
        /// list below.
        /// </summary>
        public string[] TeamChannelIdSelectionFields { get; set; } = new string[] { "ItemId", "Title", "Description", "Thumbnail", "Category", "Sharepoint_ItemId" };
        public string[] TeamChannelSelectionFields { get; set; } = new string[] { "ItemId", "Title", "Description", "Thumbnail", "Category", "Files", "Folders", "Messages", "Sharepoint_ItemId" };

        public void SetTeamChannelAuthenticator(IAuthenticator Authenticator)
        {
            TeamChannelProviderInstance.SetAuthenticator(Authenticator);
        }

        public IPageIterator<TeamChannelItem> ReadTeamChannels(ProviderQuery ProviderQuery)
        {
            // Listing channels asks for the lighter Id list. Fetching one channel through
            // ReadTeamChannel also requests files, folders and messages.
            ProviderQuery.SelectFields = TeamChannelIdSelectionFields;
            return TeamChannelProviderInstance.Read(ProviderQuery);
        }

        public TeamChannelItem ReadTeamChannel(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = TeamChannelSelectionFields;
            // The single-channel read applies the full list, including Sharepoint_ItemId along
            // with the content fields.
            return TeamChannelProviderInstance.Read(ProviderSelect);
        }

        public TeamChannelItem WriteTeamChannel(TeamChannelItem ChannelItem)
        {
            return TeamChannelProviderInstance.Write(ChannelItem);
        }
        public bool CloseTeamChannelProvider()
        {
            return TeamChannelProviderInstance.Close();
        }

        public Error AnalyzeTeamChannelMemberProvider()
        {
            return TeamChannelProviderInstance.Analyze();
        }
        #endregion

        #region TeamChannelMessages
        /// <summary>
        /// The message Id list holds type, creation time, importance and attachments. The full list
        /// adds summary, sender and body.
        /// </summary>
        public string[] TeamChannelMessagesIdSelectionFields { get; set; } = new string[] { "ItemId", "Type", "CreatedDateTime", "Importance", "Attachments" };
        public string[] TeamChannelMessagesSelectionFields { get; set; } = new string[] { "ItemId", "Type", "CreatedDateTime", "Importance", "Attachments", "Summary", "SenderName", "SenderEmail", "Body" };

        public void SetTeamChannelMessagesAuthenticator(IAuthenticator Authenticator)
        {
            TeamChannelMessagesProviderInstance.SetAuthenticator(Authenticator);
        }

        public IPageIterator<TeamChannelMessagesItem> ReadTeamChannelMessages(ProviderQuery ProviderQuery)
        {
            // Message reads leave SelectFields exactly as the caller set them on the query or
            // select.
            return TeamChannelMessagesProviderInstance.Read(ProviderQuery);
        }

        public TeamChannelMessagesItem ReadTeamChannelMessage(ProviderSelect ProviderSelect)
        {
            return TeamChannelMessagesProviderInstance.Read(ProviderSelect);
        }

        public TeamChannelMessagesItem WriteTeamChannelMessage(TeamChannelMessagesItem ChannelMessagesItem)
        {
            return TeamChannelMessagesProviderInstance.Write(ChannelMessagesItem);
        }
        /// <summary>
        /// Closes only the channel message provider; the channel provider itself is closed
        /// separately.
        /// </summary>
        public bool CloseTeamChannelMessageProvider()
        {
            return TeamChannelMessagesProviderInstance.Close();
        }

        #endregion

        #region SiteListItem

        /// <summary>
        /// Neither site list field has an initializer, so both start null. Until one is assigned,
        /// site list reads set SelectFields to null on the caller's object.
        /// </summary>
        public string[] SiteListItemIdSelectionFields { get; set; }
        public string[] SiteListItemSelectionFields { get; set; }

        public void SetSiteListItemAuthenticator(IAuthenticator Authenticator)
        {
            SiteListItemProviderInstance.SetAuthenticator(Authenticator);
        }

        public IPageIterator<SiteListItem> ReadSiteListItem(ProviderQuery ProviderQuery)
        {
            // Queries apply the Id list. Assign it first if the provider needs specific fields.
            ProviderQuery.SelectFields = SiteListItemIdSelectionFields;
            return SiteListItemProviderInstance.Read(ProviderQuery);
        }

        public SiteListItem ReadSiteListItem(ProviderSelect ProviderSelect)
        {
            // The single read also applies the Id list, the same as the query overload above.
            ProviderSelect.SelectFields = SiteListItemIdSelectionFields;
            return SiteListItemProviderInstance.Read(ProviderSelect);
        }

        public SiteListItem WriteSiteListItem(SiteListItem SiteListItem)
        {
            return SiteListItemProviderInstance.Write(SiteListItem);
        }

        public bool CloseSiteListItemProvider()
        {
            return SiteListItemProviderInstance.Close();
        }

        public Error AnalyzeSiteListItemProvider()
        {
            return SiteListItemProviderInstance.Analyze();
        }
        #endregion

        #region SiteGenericListItem

        /// <summary>
        /// Generic list items are identified by ItemId alone.
        /// </summary>
        public string[] SiteGenericListItemIdSelectionFields { get; set; } = new string[] { "ItemId" };
        /// <summary>
        /// Fields appears only in this full list.
        /// </summary>
        public string[] SiteGenericListItemSelectionFields { get; set; } = new string[] { "ItemId", "Fields" };

        public void SetSiteGenericListItemAuthenticator(IAuthenticator Authenticator)
        {
            SiteGenericListItemProviderInstance.SetAuthenticator(Authenticator);
        }

        public IPageIterator<SiteListItemItem> ReadSiteGenericListItem(ProviderQuery ProviderQuery)
        {
            // Generic list queries apply the Id list, so only ItemId is requested.
            ProviderQuery.SelectFields = SiteGenericListItemIdSelectionFields;
            return SiteGenericListItemProviderInstance.Read(ProviderQuery);
        }

        public SiteListItemItem ReadSiteGenericListItem(ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = SiteGenericListItemIdSelectionFields;
            // The single generic list read also applies the Id list, matching the query overload.
            return SiteGenericListItemProviderInstance.Read(ProviderSelect);
        }

        public SiteListItemItem WriteSiteGenericListItem(SiteListItemItem SiteListItemItem)
        {
            return SiteGenericListItemProviderInstance.Write(SiteListItemItem);
        }

        public bool CloseSiteGenericListItemProvider()
        {
            return SiteGenericListItemProviderInstance.Close();
        }

        public Error AnalyzeSiteGenericListItemProvider()
        {
            // Forwards to the generic list provider, whose slot is filled by
            // SetSiteGenericListItemProvider.
            return SiteGenericListItemProviderInstance.Analyze();
        }
        #endregion
    }
}
