// Stand-in for the Microsoft Graph client (its core cannot be had here, and no tenant can be
// reached): one plain method per Graph call that the Microsoft 365 provider makes, working on the
// tenant folder that TenantStore.cs describes. The client is made with an access token from
// TokenEndpoint; the token names the tenant. Failures are ServiceExceptions carrying the HTTP
// status Graph would answer with (404 for a missing user, item or folder, 409 for a folder or
// category name already taken, 400 for a malformed id).
using MimeKit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace Microsoft.Graph
{
    public class GraphServiceClient
    {
        private const string FolderFile = ".folder.json";
        private readonly TenantStore Store;

        public GraphServiceClient(string accessToken)
        {
            Store = TenantStore.Open(TokenEndpoint.Validate(accessToken).TenantId, HttpStatusCode.Unauthorized);
        }

        #region Users and groups

        public CollectionPage<User> ListUsers(int top, string skipToken)
        {
            return TenantStore.Page(TenantStore.Directories(Store.PathOf("users")).Select(LoadUser), top, skipToken);
        }

        /// <summary>By id (the user's directory name), user principal name or mail address.</summary>
        public User GetUser(string idOrUpn)
        {
            return LoadUser(UserDirectory(idOrUpn));
        }

        public User CreateUser(User user)
        {
            var directory = Store.PathOf("users", OneSegment(user.UserPrincipalName));
            if (Directory.Exists(directory))
                throw new ServiceException(HttpStatusCode.BadRequest, "Request_BadRequest", "Another object with the same value for property userPrincipalName already exists.");
            TenantStore.WriteJson(Path.Combine(directory, "user.json"), user);
            return LoadUser(directory);
        }

        public CollectionPage<Group> ListGroups(int top, string skipToken, bool teamsOnly = false)
        {
            return TenantStore.Page(TenantStore.Directories(Store.PathOf("groups"))
                .Where(d => !teamsOnly || System.IO.File.Exists(Path.Combine(d, "team.json"))).Select(LoadGroup), top, skipToken);
        }

        public Group GetGroup(string id)
        {
            return LoadGroup(GroupDirectory(id));
        }

        public Group CreateGroup(Group group)
        {
            var directory = Store.PathOf("groups", TenantStore.NewName());
            TenantStore.WriteJson(Path.Combine(directory, "group.json"), group);
            return LoadGroup(directory);
        }

        /// <summary>The members that are users of the tenant.</summary>
        public CollectionPage<User> ListGroupMembers(string groupId, int top, string skipToken)
        {
            var members = ReadMembers(GroupDirectory(groupId)).Select(m => FindUserDirectory(m)).Where(d => d != null).Select(LoadUser);
            return TenantStore.Page(members, top, skipToken);
        }

        public void AddGroupMember(string groupId, string userId)
        {
            var directory = GroupDirectory(groupId);
            var id = GetUser(userId).Id;
            var members = ReadMembers(directory);
            if (!members.Contains(id, StringComparer.OrdinalIgnoreCase))
                TenantStore.WriteJson(Path.Combine(directory, "members.json"), members.Append(id).ToArray());
        }

        private string UserDirectory(string idOrUpn)
        {
            return FindUserDirectory(idOrUpn) ?? throw new ServiceException(HttpStatusCode.NotFound, "Request_ResourceNotFound", $"Resource '{idOrUpn}' does not exist or one of its queried reference-property objects are not present.");
        }

        private string FindUserDirectory(string idOrUpn)
        {
            var users = TenantStore.Directories(Store.PathOf("users")).ToList();
            return users.FirstOrDefault(d => Same(Path.GetFileName(d), idOrUpn))
                ?? users.FirstOrDefault(d => { var u = LoadUser(d); return Same(u.Mail, idOrUpn) || Same(u.UserPrincipalName, idOrUpn); });
        }

        private static User LoadUser(string directory)
        {
            var name = Path.GetFileName(directory);
            var user = TenantStore.ReadJson<User>(Path.Combine(directory, "user.json")) ?? new User();
            user.Id = name;
            user.UserPrincipalName ??= name;
            user.DisplayName ??= name;
            // Graph never hands a password out.
            user.PasswordProfile = null;
            return user;
        }

        /// <summary>By id (the group's directory name) or mail address.</summary>
        private string GroupDirectory(string id)
        {
            var groups = TenantStore.Directories(Store.PathOf("groups")).ToList();
            return groups.FirstOrDefault(d => Same(Path.GetFileName(d), id)) ?? groups.FirstOrDefault(d => Same(LoadGroup(d).Mail, id))
                ?? throw new ServiceException(HttpStatusCode.NotFound, "Request_ResourceNotFound", $"Resource '{id}' does not exist.");
        }

        private static Group LoadGroup(string directory)
        {
            var group = TenantStore.ReadJson<Group>(Path.Combine(directory, "group.json")) ?? new Group();
            group.Id = Path.GetFileName(directory);
            group.DisplayName ??= group.Id;
            if (System.IO.File.Exists(Path.Combine(directory, "team.json")))
                group.ResourceProvisioningOptions = new[] { "Team" };
            return group;
        }

        private static List<string> ReadMembers(string groupDirectory)
        {
            return TenantStore.ReadJson<List<string>>(Path.Combine(groupDirectory, "members.json")) ?? new List<string>();
        }

        #endregion

        #region Teams and channels

        public Team GetTeam(string groupId)
        {
            var directory = TeamDirectory(groupId);
            var team = TenantStore.ReadJson<Team>(Path.Combine(directory, "team.json"));
            team.Id = Path.GetFileName(directory);
            team.DisplayName ??= LoadGroup(directory).DisplayName;
            return team;
        }

        /// <summary>Makes the team's group, the team and its General channel.</summary>
        public Team CreateTeam(Team team)
        {
            var group = CreateGroup(new Group { DisplayName = team.DisplayName, Description = team.Description, GroupTypes = new[] { "Unified" }, MailEnabled = true, SecurityEnabled = false });
            TenantStore.WriteJson(Store.PathOf("groups", group.Id, "team.json"), team);
            CreateChannel(group.Id, new Channel { DisplayName = "General", MembershipType = ChannelMembershipType.Standard });
            return GetTeam(group.Id);
        }

        /// <summary>Ends the migration mode a team was made in; a team not in it gives 400.</summary>
        public void CompleteMigration(string teamId)
        {
            var team = GetTeam(teamId);
            if (team.TeamCreationMode != "migration")
                throw new ServiceException(HttpStatusCode.BadRequest, "BadRequest", $"Team '{teamId}' is not in migration mode.");
            team.TeamCreationMode = null;
            TenantStore.WriteJson(Path.Combine(TeamDirectory(teamId), "team.json"), team);
        }

        public List<Channel> ListChannels(string teamId)
        {
            return TenantStore.Directories(Path.Combine(TeamDirectory(teamId), "channels")).Select(LoadChannel).ToList();
        }

        public Channel GetChannel(string teamId, string channelId)
        {
            return LoadChannel(ChannelDirectory(teamId, channelId));
        }

        public Channel CreateChannel(string teamId, Channel channel)
        {
            if (ListChannels(teamId).Any(c => Same(c.DisplayName, channel.DisplayName)))
                throw new ServiceException(HttpStatusCode.Conflict, "NameAlreadyExists", $"Channel name '{channel.DisplayName}' already exists.");
            channel.CreatedDateTime ??= DateTimeOffset.UtcNow;
            var directory = Path.Combine(TeamDirectory(teamId), "channels", TenantStore.NewName());
            TenantStore.WriteJson(Path.Combine(directory, "channel.json"), channel);
            return LoadChannel(directory);
        }

        /// <summary>The channel's folder in the team's drive ("groups/&lt;id&gt;"), made on first use.</summary>
        public DriveItem GetChannelFilesFolder(string teamId, string channelId)
        {
            var channel = GetChannel(teamId, channelId);
            var driveId = "groups/" + Path.GetFileName(TeamDirectory(teamId));
            Directory.CreateDirectory(Path.Combine(DriveDirectory(driveId), OneSegment(channel.DisplayName)));
            return GetDriveItem(driveId, channel.DisplayName);
        }

        /// <summary>Top-level messages and replies, oldest first.</summary>
        public CollectionPage<ChatMessage> ListChannelMessages(string teamId, string channelId, int top, string skipToken)
        {
            var directory = ChannelDirectory(teamId, channelId);
            var messages = TenantStore.Files(Path.Combine(directory, "messages"), ".json").Select(LoadChatMessage).OrderBy(m => m.CreatedDateTime).ToList();
            return TenantStore.Page(messages, top, skipToken);
        }

        public ChatMessage GetChannelMessage(string teamId, string channelId, string messageId)
        {
            var file = Path.Combine(ChannelDirectory(teamId, channelId), "messages", OneSegment(messageId) + ".json");
            return System.IO.File.Exists(file) ? LoadChatMessage(file) : throw TenantStore.NotFound("message", messageId);
        }

        /// <summary>A reply names its message in ReplyToId. Outside migration mode the message is dated now.</summary>
        public ChatMessage CreateChannelMessage(string teamId, string channelId, ChatMessage message)
        {
            var team = GetTeam(teamId);
            if (message.ReplyToId != null)
                GetChannelMessage(teamId, channelId, message.ReplyToId);
            if (team.TeamCreationMode != "migration" || message.CreatedDateTime == null)
                message.CreatedDateTime = DateTimeOffset.UtcNow;
            message.Id = null;
            message.ChannelIdentity = null;
            var file = Path.Combine(ChannelDirectory(teamId, channelId), "messages", TenantStore.NewName() + ".json");
            TenantStore.WriteJson(file, message);
            return LoadChatMessage(file);
        }

        public CollectionPage<AadUserConversationMember> ListTeamMembers(string teamId, int top, string skipToken)
        {
            GetTeam(teamId);
            var members = ListGroupMembers(teamId, int.MaxValue, null).Select(u => new AadUserConversationMember
            {
                Id = u.Id,
                UserId = u.Id,
                Email = u.Mail ?? u.UserPrincipalName,
                DisplayName = u.DisplayName,
                Roles = new string[0],
            });
            return TenantStore.Page(members, top, skipToken);
        }

        public AadUserConversationMember AddTeamMember(string teamId, AadUserConversationMember member)
        {
            GetTeam(teamId);
            var id = GetUser(member.UserId ?? member.Email).Id;
            AddGroupMember(teamId, id);
            return ListTeamMembers(teamId, int.MaxValue, null).First(m => m.UserId == id);
        }

        private static Channel LoadChannel(string directory)
        {
            var channel = TenantStore.ReadJson<Channel>(Path.Combine(directory, "channel.json")) ?? new Channel();
            channel.Id = Path.GetFileName(directory);
            channel.DisplayName ??= channel.Id;
            channel.MembershipType ??= ChannelMembershipType.Standard;
            return channel;
        }

        private string TeamDirectory(string teamId)
        {
            var directory = GroupDirectory(teamId);
            return System.IO.File.Exists(Path.Combine(directory, "team.json")) ? directory : throw TenantStore.NotFound("team", teamId);
        }

        private string ChannelDirectory(string teamId, string channelId)
        {
            var directory = Path.Combine(TeamDirectory(teamId), "channels", OneSegment(channelId));
            return Directory.Exists(directory) ? directory : throw TenantStore.NotFound("channel", channelId);
        }

        /// <summary>A message file lies in groups/&lt;team&gt;/channels/&lt;channel&gt;/messages.</summary>
        private static ChatMessage LoadChatMessage(string file)
        {
            var message = TenantStore.ReadJson<ChatMessage>(file);
            var channel = Path.GetDirectoryName(Path.GetDirectoryName(file));
            message.Id = Path.GetFileNameWithoutExtension(file);
            message.CreatedDateTime ??= System.IO.File.GetCreationTimeUtc(file);
            message.ChannelIdentity = new ChannelIdentity { TeamId = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(channel))), ChannelId = Path.GetFileName(channel) };
            return message;
        }

        #endregion

        #region Sites and lists

        public CollectionPage<Site> ListSites(int top, string skipToken)
        {
            return TenantStore.Page(TenantStore.Directories(Store.PathOf("sites")).Select(LoadSite), top, skipToken);
        }

        public Site GetSite(string id)
        {
            return LoadSite(SiteDirectory(id));
        }

        /// <summary>The site is named by its Name, else given a new one.</summary>
        public Site CreateSite(Site site)
        {
            var directory = Store.PathOf("sites", OneSegment(site.Name ?? TenantStore.NewName()));
            if (Directory.Exists(directory))
                throw new ServiceException(HttpStatusCode.Conflict, "nameAlreadyExists", $"A site named '{site.Name}' already exists.");
            site.CreatedDateTime ??= DateTimeOffset.UtcNow;
            TenantStore.WriteJson(Path.Combine(directory, "site.json"), site);
            return LoadSite(directory);
        }

        public List<List> ListLists(string siteId)
        {
            return TenantStore.Directories(Path.Combine(SiteDirectory(siteId), "lists")).Select(d => LoadList(siteId, d)).ToList();
        }

        public List GetList(string siteId, string listId)
        {
            return LoadList(siteId, ListDirectory(siteId, listId));
        }

        public List CreateList(string siteId, List list)
        {
            if (ListLists(siteId).Any(l => Same(l.DisplayName, list.DisplayName)))
                throw new ServiceException(HttpStatusCode.Conflict, "nameAlreadyExists", $"A list named '{list.DisplayName}' already exists.");
            var directory = Path.Combine(SiteDirectory(siteId), "lists", TenantStore.NewName());
            list.CreatedDateTime ??= DateTimeOffset.UtcNow;
            TenantStore.WriteJson(Path.Combine(directory, "list.json"), list);
            return LoadList(siteId, directory);
        }

        public CollectionPage<ListItem> ListListItems(string siteId, string listId, int top, string skipToken)
        {
            var items = TenantStore.Files(Path.Combine(ListDirectory(siteId, listId), "items"), ".json").Select(LoadListItem);
            return TenantStore.Page(items, top, skipToken);
        }

        public ListItem GetListItem(string siteId, string listId, string itemId)
        {
            var file = Path.Combine(ListDirectory(siteId, listId), "items", OneSegment(itemId) + ".json");
            return System.IO.File.Exists(file) ? LoadListItem(file) : throw TenantStore.NotFound("list item", itemId);
        }

        public ListItem CreateListItem(string siteId, string listId, ListItem item)
        {
            var file = Path.Combine(ListDirectory(siteId, listId), "items", TenantStore.NewName() + ".json");
            item.CreatedDateTime ??= DateTimeOffset.UtcNow;
            TenantStore.WriteJson(file, item);
            return LoadListItem(file);
        }

        private string SiteDirectory(string id)
        {
            var directory = Store.PathOf("sites", OneSegment(id));
            return Directory.Exists(directory) ? directory : throw new ServiceException(HttpStatusCode.NotFound, "itemNotFound", $"Site '{id}' not found.");
        }

        private string ListDirectory(string siteId, string listId)
        {
            var directory = Path.Combine(SiteDirectory(siteId), "lists", OneSegment(listId));
            return Directory.Exists(directory) ? directory : throw TenantStore.NotFound("list", listId);
        }

        private Site LoadSite(string directory)
        {
            var site = TenantStore.ReadJson<Site>(Path.Combine(directory, "site.json")) ?? new Site();
            site.Id = Path.GetFileName(directory);
            site.Name ??= site.Id;
            site.DisplayName ??= site.Name;
            site.WebUrl ??= $"https://{Store.Name}/sites/{site.Id}";
            return site;
        }

        private List LoadList(string siteId, string directory)
        {
            var list = TenantStore.ReadJson<List>(Path.Combine(directory, "list.json")) ?? new List();
            list.Id = Path.GetFileName(directory);
            list.DisplayName ??= list.Id;
            list.Name ??= list.DisplayName;
            list.ListInfo ??= new ListInfo { Template = "genericList" };
            list.WebUrl ??= $"https://{Store.Name}/sites/{siteId}/lists/{list.Id}";
            return list;
        }

        private static ListItem LoadListItem(string file)
        {
            var item = TenantStore.ReadJson<ListItem>(file);
            item.Id = Path.GetFileNameWithoutExtension(file);
            item.CreatedDateTime ??= System.IO.File.GetCreationTimeUtc(file);
            item.LastModifiedDateTime ??= System.IO.File.GetLastWriteTimeUtc(file);
            return item;
        }

        #endregion

        #region Mail

        /// <summary>Every mail folder of the mailbox, parents before children; a top folder's parent is "".</summary>
        public List<MailFolder> ListMailFolders(string user)
        {
            var root = MailboxPath(user, "mail");
            var folders = new List<MailFolder>();
            void Walk(string directory, string parentId)
            {
                foreach (var child in TenantStore.Directories(directory))
                {
                    var id = parentId.Length == 0 ? Path.GetFileName(child) : parentId + "/" + Path.GetFileName(child);
                    folders.Add(LoadMailFolder(child, id, parentId));
                    Walk(child, id);
                }
            }
            Walk(root, "");
            return folders;
        }

        public MailFolder GetMailFolder(string user, string folderId)
        {
            var directory = ExistingDirectory(MailboxPath(user, "mail", folderId), "mail folder", folderId);
            var segments = TenantStore.Segments(folderId);
            return LoadMailFolder(directory, folderId, string.Join("/", segments.Take(segments.Length - 1)));
        }

        /// <summary>Under the parent ("" or null: the mailbox root); a sibling of the same name gives 409.</summary>
        public MailFolder CreateMailFolder(string user, string parentFolderId, MailFolder folder)
        {
            var parent = ExistingDirectory(MailboxPath(user, "mail", parentFolderId ?? ""), "mail folder", parentFolderId);
            if (ListMailFolders(user).Any(f => f.ParentFolderId == (parentFolderId ?? "") && Same(f.DisplayName, folder.DisplayName)))
                throw new ServiceException(HttpStatusCode.Conflict, "ErrorFolderExists", "A folder with the specified name already exists.");
            var name = CreateContainer(parent, folder.DisplayName, new MailFolder { DisplayName = folder.DisplayName });
            return GetMailFolder(user, string.IsNullOrEmpty(parentFolderId) ? name : parentFolderId + "/" + name);
        }

        /// <summary>The folder's messages in name order, optionally those whose date (receivedDateTime,
        /// sentDateTime or createdDateTime) lies between from and to, both included.</summary>
        public CollectionPage<Message> ListMessages(string user, string folderId, int top, string skipToken,
            string dateProperty = null, DateTimeOffset? from = null, DateTimeOffset? to = null)
        {
            var directory = ExistingDirectory(MailboxPath(user, "mail", folderId ?? ""), "mail folder", folderId);
            var messages = TenantStore.Files(directory, ".eml").Select(f => LoadMessage(folderId ?? "", f)).Where(m =>
            {
                var date = dateProperty == "sentDateTime" ? m.SentDateTime : dateProperty == "createdDateTime" ? m.CreatedDateTime : m.ReceivedDateTime;
                return (from == null || date >= from) && (to == null || date <= to);
            });
            return TenantStore.Page(messages, top, skipToken);
        }

        public Message GetMessage(string user, string messageId)
        {
            return LoadMessage(ParentId(messageId), MessageFile(user, messageId));
        }

        /// <summary>The message as MIME.</summary>
        public byte[] GetMessageContent(string user, string messageId)
        {
            return System.IO.File.ReadAllBytes(MessageFile(user, messageId));
        }

        /// <summary>Imports the MIME message into the folder with the given properties (isRead, isDraft,
        /// dates, categories, importance); what they leave out is read from the MIME.</summary>
        public Message CreateMessage(string user, string folderId, byte[] mime, Message properties)
        {
            var directory = ExistingDirectory(MailboxPath(user, "mail", folderId ?? ""), "mail folder", folderId);
            MimeMessage.Load(new MemoryStream(mime));
            var name = TenantStore.NewName();
            System.IO.File.WriteAllBytes(Path.Combine(directory, name + ".eml"), mime);
            if (properties != null)
            {
                properties.Id = null;
                properties.ParentFolderId = null;
                TenantStore.WriteJson(Path.Combine(directory, name + ".json"), properties);
            }
            return GetMessage(user, string.IsNullOrEmpty(folderId) ? name : folderId + "/" + name);
        }

        private string MessageFile(string user, string messageId)
        {
            var file = MailboxPath(user, "mail", messageId) + ".eml";
            return System.IO.File.Exists(file) ? file : throw TenantStore.NotFound("message", messageId);
        }

        private static MailFolder LoadMailFolder(string directory, string id, string parentId)
        {
            var folder = TenantStore.ReadJson<MailFolder>(Path.Combine(directory, FolderFile)) ?? new MailFolder();
            folder.Id = id;
            folder.ParentFolderId = parentId;
            folder.DisplayName ??= Path.GetFileName(directory);
            return folder;
        }

        private static Message LoadMessage(string folderId, string emlFile)
        {
            var name = Path.GetFileNameWithoutExtension(emlFile);
            var message = TenantStore.ReadJson<Message>(Path.ChangeExtension(emlFile, ".json")) ?? new Message();
            HeaderList headers;
            using (var stream = System.IO.File.OpenRead(emlFile))
                headers = HeaderList.Load(stream);
            message.Id = folderId.Length == 0 ? name : folderId + "/" + name;
            message.ParentFolderId = folderId;
            message.Subject ??= headers[HeaderId.Subject] ?? "";
            message.InternetMessageId ??= headers[HeaderId.MessageId];
            if (message.SentDateTime == null && MimeKit.Utils.DateUtils.TryParse(headers[HeaderId.Date] ?? "", out DateTimeOffset sent))
                message.SentDateTime = sent;
            message.ReceivedDateTime ??= message.SentDateTime ?? System.IO.File.GetLastWriteTimeUtc(emlFile);
            message.CreatedDateTime ??= message.ReceivedDateTime;
            message.LastModifiedDateTime ??= System.IO.File.GetLastWriteTimeUtc(emlFile);
            message.IsRead ??= false;
            message.IsDraft ??= false;
            return message;
        }

        #endregion

        #region Calendars, contacts, categories and tasks

        public List<Calendar> ListCalendars(string user)
        {
            return TenantStore.Directories(MailboxPath(user, "calendars")).Select(LoadCalendar).ToList();
        }

        public Calendar GetCalendar(string user, string calendarId)
        {
            return LoadCalendar(ExistingDirectory(MailboxPath(user, "calendars", OneSegment(calendarId)), "calendar", calendarId));
        }

        public Calendar CreateCalendar(string user, Calendar calendar)
        {
            if (ListCalendars(user).Any(c => Same(c.Name, calendar.Name)))
                throw new ServiceException(HttpStatusCode.Conflict, "ErrorFolderExists", "A folder with the specified name already exists.");
            return GetCalendar(user, CreateContainer(MailboxPath(user, "calendars"), calendar.Name, new Calendar { Name = calendar.Name }));
        }

        /// <summary>The calendar's events in name order, optionally those starting between from and to.</summary>
        public CollectionPage<Event> ListEvents(string user, string calendarId, int top, string skipToken, DateTimeOffset? from = null, DateTimeOffset? to = null)
        {
            var directory = ExistingDirectory(MailboxPath(user, "calendars", OneSegment(calendarId)), "calendar", calendarId);
            var events = TenantStore.Files(directory, ".json").Select(f => LoadEvent(calendarId, f)).Where(e =>
            {
                var start = ToOffset(e.Start);
                return start == null || ((from == null || start >= from) && (to == null || start <= to));
            });
            return TenantStore.Page(events, top, skipToken);
        }

        public Event GetEvent(string user, string eventId)
        {
            return LoadEvent(ParentId(eventId), EventFile(user, eventId));
        }

        public Event CreateEvent(string user, string calendarId, Event @event)
        {
            var directory = ExistingDirectory(MailboxPath(user, "calendars", OneSegment(calendarId)), "calendar", calendarId);
            @event.Id = null;
            @event.CreatedDateTime ??= DateTimeOffset.UtcNow;
            @event.LastModifiedDateTime = DateTimeOffset.UtcNow;
            var name = TenantStore.NewName();
            TenantStore.WriteJson(Path.Combine(directory, name + ".json"), @event);
            return GetEvent(user, calendarId + "/" + name);
        }

        public List<FileAttachment> ListEventAttachments(string user, string eventId)
        {
            var directory = Path.ChangeExtension(EventFile(user, eventId), null);
            return (Directory.Exists(directory) ? Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
                .Select(f => new FileAttachment
                {
                    Id = Path.GetFileName(f),
                    Name = Path.GetFileName(f),
                    ContentBytes = System.IO.File.ReadAllBytes(f),
                    ContentType = MimeTypes.GetMimeType(f),
                    Size = (int)new FileInfo(f).Length,
                    IsInline = false,
                }).ToList();
        }

        public FileAttachment AddEventAttachment(string user, string eventId, FileAttachment attachment)
        {
            var directory = Path.ChangeExtension(EventFile(user, eventId), null);
            Directory.CreateDirectory(directory);
            var name = PlainName(attachment.Name) ? attachment.Name : TenantStore.NewName();
            System.IO.File.WriteAllBytes(Path.Combine(directory, name), attachment.ContentBytes ?? new byte[0]);
            return ListEventAttachments(user, eventId).First(a => a.Id == name);
        }

        public List<ContactFolder> ListContactFolders(string user)
        {
            return TenantStore.Directories(MailboxPath(user, "contacts")).Select(LoadContactFolder).ToList();
        }

        public ContactFolder GetContactFolder(string user, string folderId)
        {
            return LoadContactFolder(ExistingDirectory(MailboxPath(user, "contacts", OneSegment(folderId)), "contact folder", folderId));
        }

        public ContactFolder CreateContactFolder(string user, ContactFolder folder)
        {
            if (ListContactFolders(user).Any(c => Same(c.DisplayName, folder.DisplayName)))
                throw new ServiceException(HttpStatusCode.Conflict, "ErrorFolderExists", "A folder with the specified name already exists.");
            return GetContactFolder(user, CreateContainer(MailboxPath(user, "contacts"), folder.DisplayName, new ContactFolder { DisplayName = folder.DisplayName }));
        }

        public CollectionPage<Contact> ListContacts(string user, string folderId, int top, string skipToken)
        {
            var directory = ExistingDirectory(MailboxPath(user, "contacts", OneSegment(folderId)), "contact folder", folderId);
            return TenantStore.Page(TenantStore.Files(directory, ".json").Select(f => LoadContact(folderId, f)), top, skipToken);
        }

        public Contact GetContact(string user, string contactId)
        {
            return LoadContact(ParentId(contactId), ContactFile(user, contactId));
        }

        public Contact CreateContact(string user, string folderId, Contact contact)
        {
            var directory = ExistingDirectory(MailboxPath(user, "contacts", OneSegment(folderId)), "contact folder", folderId);
            contact.Id = null;
            contact.ParentFolderId = null;
            contact.CreatedDateTime ??= DateTimeOffset.UtcNow;
            contact.LastModifiedDateTime = DateTimeOffset.UtcNow;
            var name = TenantStore.NewName();
            TenantStore.WriteJson(Path.Combine(directory, name + ".json"), contact);
            return GetContact(user, folderId + "/" + name);
        }

        /// <summary>The contact's photo, or null when it has none.</summary>
        public byte[] GetContactPhoto(string user, string contactId)
        {
            var file = Path.ChangeExtension(ContactFile(user, contactId), ".photo");
            return System.IO.File.Exists(file) ? System.IO.File.ReadAllBytes(file) : null;
        }

        public void SetContactPhoto(string user, string contactId, byte[] photo)
        {
            System.IO.File.WriteAllBytes(Path.ChangeExtension(ContactFile(user, contactId), ".photo"), photo);
        }

        public List<OutlookCategory> ListCategories(string user)
        {
            var categories = TenantStore.ReadJson<List<OutlookCategory>>(MailboxPath(user, "categories.json")) ?? new List<OutlookCategory>();
            foreach (var category in categories)
            {
                category.Id ??= category.DisplayName;
                category.Color ??= CategoryColor.None;
            }
            return categories;
        }

        public OutlookCategory GetCategory(string user, string id)
        {
            return ListCategories(user).FirstOrDefault(c => c.Id == id) ?? throw TenantStore.NotFound("category", id);
        }

        public OutlookCategory CreateCategory(string user, OutlookCategory category)
        {
            var categories = ListCategories(user);
            if (string.IsNullOrEmpty(category.DisplayName) || categories.Any(c => Same(c.DisplayName, category.DisplayName)))
                throw new ServiceException(HttpStatusCode.Conflict, "ErrorDuplicateCategory", $"A category named '{category.DisplayName}' already exists.");
            var created = new OutlookCategory { Id = Guid.NewGuid().ToString(), DisplayName = category.DisplayName, Color = category.Color ?? CategoryColor.None };
            categories.Add(created);
            TenantStore.WriteJson(MailboxPath(user, "categories.json"), categories);
            return created;
        }

        public List<TodoTaskList> ListTaskLists(string user)
        {
            return TenantStore.Directories(MailboxPath(user, "todo")).Select(LoadTaskList).ToList();
        }

        public TodoTaskList GetTaskList(string user, string listId)
        {
            return LoadTaskList(ExistingDirectory(MailboxPath(user, "todo", OneSegment(listId)), "task list", listId));
        }

        public TodoTaskList CreateTaskList(string user, TodoTaskList list)
        {
            if (ListTaskLists(user).Any(l => Same(l.DisplayName, list.DisplayName)))
                throw new ServiceException(HttpStatusCode.Conflict, "ErrorFolderExists", "A folder with the specified name already exists.");
            return GetTaskList(user, CreateContainer(MailboxPath(user, "todo"), list.DisplayName, new TodoTaskList { DisplayName = list.DisplayName }));
        }

        public CollectionPage<TodoTask> ListTasks(string user, string listId, int top, string skipToken)
        {
            var directory = ExistingDirectory(MailboxPath(user, "todo", OneSegment(listId)), "task list", listId);
            return TenantStore.Page(TenantStore.Files(directory, ".json").Select(LoadTask), top, skipToken);
        }

        public TodoTask GetTask(string user, string listId, string taskId)
        {
            var file = MailboxPath(user, "todo", OneSegment(listId), OneSegment(taskId) + ".json");
            return System.IO.File.Exists(file) ? LoadTask(file) : throw TenantStore.NotFound("task", taskId);
        }

        public TodoTask CreateTask(string user, string listId, TodoTask task)
        {
            var directory = ExistingDirectory(MailboxPath(user, "todo", OneSegment(listId)), "task list", listId);
            task.Id = null;
            task.CreatedDateTime ??= DateTimeOffset.UtcNow;
            task.LastModifiedDateTime = DateTimeOffset.UtcNow;
            var name = TenantStore.NewName();
            TenantStore.WriteJson(Path.Combine(directory, name + ".json"), task);
            return GetTask(user, listId, name);
        }

        private string EventFile(string user, string eventId)
        {
            var file = MailboxPath(user, "calendars", eventId) + ".json";
            return TenantStore.Segments(eventId).Length == 2 && System.IO.File.Exists(file) ? file : throw TenantStore.NotFound("event", eventId);
        }

        private string ContactFile(string user, string contactId)
        {
            var file = MailboxPath(user, "contacts", contactId) + ".json";
            return TenantStore.Segments(contactId).Length == 2 && System.IO.File.Exists(file) ? file : throw TenantStore.NotFound("contact", contactId);
        }

        private static Calendar LoadCalendar(string directory)
        {
            var calendar = TenantStore.ReadJson<Calendar>(Path.Combine(directory, FolderFile)) ?? new Calendar();
            calendar.Id = Path.GetFileName(directory);
            calendar.Name ??= calendar.Id;
            return calendar;
        }

        private static Event LoadEvent(string calendarId, string file)
        {
            var @event = TenantStore.ReadJson<Event>(file);
            @event.Id = calendarId + "/" + Path.GetFileNameWithoutExtension(file);
            @event.CreatedDateTime ??= System.IO.File.GetCreationTimeUtc(file);
            @event.LastModifiedDateTime ??= System.IO.File.GetLastWriteTimeUtc(file);
            var attachments = Path.ChangeExtension(file, null);
            @event.HasAttachments = Directory.Exists(attachments) && Directory.EnumerateFiles(attachments).Any();
            return @event;
        }

        private static ContactFolder LoadContactFolder(string directory)
        {
            var folder = TenantStore.ReadJson<ContactFolder>(Path.Combine(directory, FolderFile)) ?? new ContactFolder();
            folder.Id = Path.GetFileName(directory);
            folder.DisplayName ??= folder.Id;
            return folder;
        }

        private static Contact LoadContact(string folderId, string file)
        {
            var contact = TenantStore.ReadJson<Contact>(file);
            contact.Id = folderId + "/" + Path.GetFileNameWithoutExtension(file);
            contact.ParentFolderId = folderId;
            contact.CreatedDateTime ??= System.IO.File.GetCreationTimeUtc(file);
            contact.LastModifiedDateTime ??= System.IO.File.GetLastWriteTimeUtc(file);
            return contact;
        }

        private static TodoTaskList LoadTaskList(string directory)
        {
            var list = TenantStore.ReadJson<TodoTaskList>(Path.Combine(directory, FolderFile)) ?? new TodoTaskList();
            list.Id = Path.GetFileName(directory);
            list.DisplayName ??= list.Id;
            return list;
        }

        private static TodoTask LoadTask(string file)
        {
            var task = TenantStore.ReadJson<TodoTask>(file);
            task.Id = Path.GetFileNameWithoutExtension(file);
            task.CreatedDateTime ??= System.IO.File.GetCreationTimeUtc(file);
            task.LastModifiedDateTime ??= System.IO.File.GetLastWriteTimeUtc(file);
            return task;
        }

        private static DateTimeOffset? ToOffset(DateTimeTimeZone value)
        {
            if (value?.DateTime == null || !DateTime.TryParse(value.DateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                return null;
            TimeZoneInfo zone;
            try
            {
                zone = string.IsNullOrEmpty(value.TimeZone) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(value.TimeZone);
            }
            catch (Exception)
            {
                zone = TimeZoneInfo.Utc;
            }
            return new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), zone.GetUtcOffset(time));
        }

        #endregion

        #region Drives

        /// <summary>The owner's ("users/&lt;upn&gt;", "groups/&lt;id&gt;", "sites/&lt;id&gt;") drive, and a
        /// site's document libraries.</summary>
        public List<Drive> ListDrives(string owner)
        {
            var drives = new List<Drive> { GetDrive(owner) };
            var segments = TenantStore.Segments(owner);
            if (segments[0] == "sites")
                drives.AddRange(ListLists(segments[1]).Where(l => l.ListInfo.Template == "documentLibrary").Select(l => GetDrive(owner + "/lists/" + l.Id)));
            return drives;
        }

        public Drive GetDrive(string driveId)
        {
            var directory = DriveDirectory(driveId);
            Directory.CreateDirectory(directory);
            var segments = TenantStore.Segments(driveId);
            return new Drive
            {
                Id = driveId,
                Name = segments.Length > 2 ? GetList(segments[1], segments[3]).DisplayName : segments[0] == "users" ? "OneDrive" : "Documents",
                DriveType = segments[0] == "users" ? "business" : "documentLibrary",
                WebUrl = $"https://{Store.Name}/{driveId}",
            };
        }

        /// <summary>Every folder of the drive, parents before children.</summary>
        public List<DriveItem> ListDriveFolders(string driveId)
        {
            var folders = new List<DriveItem>();
            void Walk(string directory, string id)
            {
                foreach (var child in TenantStore.Directories(directory))
                {
                    var childId = id.Length == 0 ? Path.GetFileName(child) : id + "/" + Path.GetFileName(child);
                    folders.Add(LoadDriveItem(driveId, childId, child));
                    Walk(child, childId);
                }
            }
            Walk(DriveDirectory(driveId), "");
            return folders;
        }

        /// <summary>The folder's children (folders first, then files), "" being the drive's root.</summary>
        public CollectionPage<DriveItem> ListChildren(string driveId, string itemId, int top, string skipToken)
        {
            var directory = ExistingDirectory(Path.Combine(DriveDirectory(driveId), Path.Combine(TenantStore.Segments(itemId))), "folder", itemId);
            var prefix = string.IsNullOrEmpty(itemId) ? "" : itemId + "/";
            var children = TenantStore.Directories(directory).Concat(TenantStore.Files(directory, ""))
                .Select(p => LoadDriveItem(driveId, prefix + Path.GetFileName(p), p));
            return TenantStore.Page(children, top, skipToken);
        }

        public DriveItem GetDriveItem(string driveId, string itemId)
        {
            var path = Path.Combine(DriveDirectory(driveId), Path.Combine(TenantStore.Segments(itemId)));
            return System.IO.File.Exists(path) || Directory.Exists(path) ? LoadDriveItem(driveId, itemId ?? "", path) : throw new ServiceException(HttpStatusCode.NotFound, "itemNotFound", $"Item '{itemId}' not found.");
        }

        public DriveItem CreateFolder(string driveId, string parentId, string name)
        {
            var parent = ExistingDirectory(Path.Combine(DriveDirectory(driveId), Path.Combine(TenantStore.Segments(parentId))), "folder", parentId);
            var path = Path.Combine(parent, OneSegment(name));
            if (System.IO.File.Exists(path) || Directory.Exists(path))
                throw new ServiceException(HttpStatusCode.Conflict, "nameAlreadyExists", $"An item named '{name}' already exists.");
            Directory.CreateDirectory(path);
            return GetDriveItem(driveId, string.IsNullOrEmpty(parentId) ? name : parentId + "/" + name);
        }

        /// <summary>Up to count bytes of the file from offset.</summary>
        public byte[] GetContent(string driveId, string itemId, long offset, int count)
        {
            var item = GetDriveItem(driveId, itemId);
            if (item.File == null)
                throw new ServiceException(HttpStatusCode.BadRequest, "notAllowed", $"'{itemId}' is a folder.");
            using (var stream = System.IO.File.OpenRead(Path.Combine(DriveDirectory(driveId), Path.Combine(TenantStore.Segments(itemId)))))
            {
                stream.Seek(Math.Min(offset, stream.Length), SeekOrigin.Begin);
                var buffer = new byte[Math.Max(0, Math.Min(count, stream.Length - stream.Position))];
                int read = 0;
                while (read < buffer.Length)
                    read += stream.Read(buffer, read, buffer.Length - read);
                return buffer;
            }
        }

        /// <summary>Starts the upload of a file named name into the parent folder; its bytes follow
        /// through UploadChunk. A file already there is replaced when the upload completes.</summary>
        public UploadSession CreateUploadSession(string driveId, string parentId, string name, DateTimeOffset? created = null, DateTimeOffset? modified = null)
        {
            ExistingDirectory(Path.Combine(DriveDirectory(driveId), Path.Combine(TenantStore.Segments(parentId))), "folder", parentId);
            OneSegment(name);
            var session = new UploadSession
            {
                UploadUrl = TenantStore.NewName(),
                ExpirationDateTime = DateTimeOffset.UtcNow.AddDays(1),
                NextExpectedRanges = new[] { "0-" },
            };
            var item = new DriveItem { Name = name, CreatedDateTime = created, LastModifiedDateTime = modified, ParentReference = new ItemReference { DriveId = driveId, Id = parentId ?? "" } };
            TenantStore.WriteJson(Store.PathOf(".uploads", session.UploadUrl + ".json"), item);
            System.IO.File.WriteAllBytes(Store.PathOf(".uploads", session.UploadUrl + ".part"), new byte[0]);
            return session;
        }

        /// <summary>Takes the bytes at offset, which must be where the bytes so far end (else 416).
        /// Gives the finished file once totalSize bytes are in, else null.</summary>
        public DriveItem UploadChunk(string uploadUrl, long offset, byte[] bytes, long totalSize)
        {
            var meta = Store.PathOf(".uploads", OneSegment(uploadUrl) + ".json");
            var part = Path.ChangeExtension(meta, ".part");
            var item = TenantStore.ReadJson<DriveItem>(meta) ?? throw new ServiceException(HttpStatusCode.NotFound, "itemNotFound", "The upload session was not found.");
            var length = new FileInfo(part).Length;
            if (offset != length || length + bytes.Length > totalSize)
                throw new ServiceException(HttpStatusCode.RequestedRangeNotSatisfiable, "invalidRange", $"Expected the bytes from {length}.");
            using (var stream = new FileStream(part, FileMode.Append))
                stream.Write(bytes, 0, bytes.Length);
            if (length + bytes.Length < totalSize)
                return null;
            var driveId = item.ParentReference.DriveId;
            var id = string.IsNullOrEmpty(item.ParentReference.Id) ? item.Name : item.ParentReference.Id + "/" + item.Name;
            var target = Path.Combine(DriveDirectory(driveId), Path.Combine(TenantStore.Segments(id)));
            System.IO.File.Move(part, target, true);
            System.IO.File.Delete(meta);
            if (item.CreatedDateTime != null) System.IO.File.SetCreationTimeUtc(target, item.CreatedDateTime.Value.UtcDateTime);
            if (item.LastModifiedDateTime != null) System.IO.File.SetLastWriteTimeUtc(target, item.LastModifiedDateTime.Value.UtcDateTime);
            return GetDriveItem(driveId, id);
        }

        private string DriveDirectory(string driveId)
        {
            var segments = TenantStore.Segments(driveId);
            bool valid = (segments.Length == 2 && (segments[0] == "users" || segments[0] == "groups" || segments[0] == "sites"))
                || (segments.Length == 4 && segments[0] == "sites" && segments[2] == "lists");
            if (!valid)
                throw new ServiceException(HttpStatusCode.BadRequest, "invalidRequest", $"Drive id is malformed: '{driveId}'.");
            var owner = segments[0] == "users" ? UserDirectory(segments[1]) : segments[0] == "groups" ? GroupDirectory(segments[1])
                : segments.Length == 2 ? SiteDirectory(segments[1]) : ListDirectory(segments[1], segments[3]);
            return Path.Combine(owner, "drive");
        }

        private DriveItem LoadDriveItem(string driveId, string id, string path)
        {
            bool isFile = System.IO.File.Exists(path);
            var segments = TenantStore.Segments(id);
            var parentId = string.Join("/", segments.Take(Math.Max(0, segments.Length - 1)));
            return new DriveItem
            {
                Id = id,
                Name = segments.Length == 0 ? "root" : segments.Last(),
                Size = isFile ? new FileInfo(path).Length : 0,
                File = isFile ? new File { MimeType = MimeTypes.GetMimeType(path) } : null,
                Folder = isFile ? null : new Folder { ChildCount = Directory.EnumerateFileSystemEntries(path).Count() },
                CreatedDateTime = System.IO.File.GetCreationTimeUtc(path),
                LastModifiedDateTime = System.IO.File.GetLastWriteTimeUtc(path),
                ParentReference = segments.Length == 0 ? null : new ItemReference { DriveId = driveId, Id = parentId, Path = "/" + parentId },
                WebUrl = $"https://{Store.Name}/{driveId}/{id}",
            };
        }

        #endregion

        #region Helpers

        /// <summary>A user's mailbox path; the user must exist. A user's mailbox is always there.</summary>
        private string MailboxPath(string user, params string[] parts)
        {
            return Path.Combine(new[] { UserDirectory(user) }.Concat(parts.SelectMany(TenantStore.Segments)).ToArray());
        }

        private static string ExistingDirectory(string directory, string what, string id)
        {
            return Directory.Exists(directory) || (string.IsNullOrEmpty(id) && Directory.CreateDirectory(directory).Exists) ? directory : throw TenantStore.NotFound(what, id);
        }

        /// <summary>Makes a directory named by the display name where that makes a plain name, else by a
        /// new name with the display name in its .folder.json; gives the directory's name.</summary>
        private static string CreateContainer(string parent, string displayName, object meta)
        {
            string name = PlainName(displayName) && !Directory.Exists(Path.Combine(parent, displayName)) ? displayName : TenantStore.NewName();
            var directory = Path.Combine(parent, name);
            Directory.CreateDirectory(directory);
            if (name != displayName)
                TenantStore.WriteJson(Path.Combine(directory, FolderFile), meta);
            return name;
        }

        /// <summary>A name that can stand as a file or directory name and an id segment.</summary>
        private static bool PlainName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length < 200 && name.IndexOfAny(new[] { '/', '\\', '\0', ':' }) < 0 && !name.StartsWith(".", StringComparison.Ordinal);
        }

        private static string ParentId(string id)
        {
            var segments = TenantStore.Segments(id);
            return string.Join("/", segments.Take(segments.Length - 1));
        }

        private static string OneSegment(string id)
        {
            var segments = TenantStore.Segments(id);
            return segments.Length == 1 ? segments[0] : throw new ServiceException(HttpStatusCode.BadRequest, "ErrorInvalidIdMalformed", $"Id is malformed: '{id}'.");
        }

        private static bool Same(string a, string b) => a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        #endregion
    }
}
