// Stand-in for Google.Apis.Gmail.v1, which is not served here: the calls the Google Workspace
// provider makes (labels: list, create; messages: list, get, insert). A mailbox is a folder:
//   <user folder>/gmail/<label name>/<id>.eml   a message filed under that label, as MIME; label
//                                               names with "/" are nested folders
//   <user folder>/gmail/<id>.eml                a message under no label (archived)
//   <user folder>/gmail/.../<id>.json           optional: {"labelIds": [...], "threadId": ...}, the
//                                               message's other labels (UNREAD, STARRED, ...)
// The system labels (INBOX, SENT, DRAFT, SPAM, TRASH, IMPORTANT, STARRED, UNREAD, CHAT and the
// CATEGORY_ ones) always exist, a folder for them is made when a message is filed there; a user
// label's id is its name. IMPORTANT, STARRED and UNREAD only mark a message and hold none. A
// message's date is its Date header, else the file's time. Raw is base64url with its padding.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using Google.Apis.Util;
using MimeKit;
using MimeKit.Utils;

namespace Google.Apis.Gmail.v1
{
    public class GmailService
    {
        public GmailService(BaseClientService.Initializer initializer)
        {
            Users = new UsersResource(initializer);
        }

        public virtual UsersResource Users { get; }
    }

    public class UsersResource
    {
        public UsersResource(BaseClientService.Initializer initializer)
        {
            Labels = new LabelsResource(initializer);
            Messages = new MessagesResource(initializer);
        }

        public virtual LabelsResource Labels { get; }
        public virtual MessagesResource Messages { get; }

        public class LabelsResource
        {
            private readonly BaseClientService.Initializer m_Initializer;

            public LabelsResource(BaseClientService.Initializer initializer)
            {
                m_Initializer = initializer;
            }

            public virtual ListRequest List(string userId) => new ListRequest(m_Initializer, userId);
            public virtual CreateRequest Create(Label body, string userId) => new CreateRequest(m_Initializer, body, userId);

            public class ListRequest
            {
                private readonly BaseClientService.Initializer m_Initializer;
                private readonly string m_UserId;

                public ListRequest(BaseClientService.Initializer initializer, string userId)
                {
                    m_Initializer = initializer;
                    m_UserId = userId;
                }

                public virtual ListLabelsResponse Execute()
                {
                    return new ListLabelsResponse { Labels = Mailbox.Open(m_Initializer, m_UserId).Labels() };
                }
            }

            /// <summary>Makes a user label; the name must be new and not a system label's.</summary>
            public class CreateRequest
            {
                private readonly BaseClientService.Initializer m_Initializer;
                private readonly Label m_Body;
                private readonly string m_UserId;

                public CreateRequest(BaseClientService.Initializer initializer, Label body, string userId)
                {
                    m_Initializer = initializer;
                    m_Body = body;
                    m_UserId = userId;
                }

                public virtual Label Execute()
                {
                    var mailbox = Mailbox.Open(m_Initializer, m_UserId);
                    string name = m_Body?.Name?.Trim('/');
                    if (string.IsNullOrEmpty(name) || name.Split('/').Any(p => p.Length == 0 || p == "." || p == ".."))
                        throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "Invalid label name.");
                    if (Mailbox.IsSystem(name) || mailbox.Labels().Any(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)))
                        throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.Conflict, "Label name exists or conflicts");
                    Directory.CreateDirectory(mailbox.LabelFolder(name));
                    return new Label { Id = name, Name = name, Type = "user" };
                }
            }
        }

        public class MessagesResource
        {
            private readonly BaseClientService.Initializer m_Initializer;

            public MessagesResource(BaseClientService.Initializer initializer)
            {
                m_Initializer = initializer;
            }

            public virtual ListRequest List(string userId) => new ListRequest(m_Initializer, userId);
            public virtual GetRequest Get(string userId, string id) => new GetRequest(m_Initializer, userId, id);
            public virtual InsertRequest Insert(Message body, string userId) => new InsertRequest(m_Initializer, body, userId);

            /// <summary>
            /// Lists the messages that carry every label of LabelIds, newest first, MaxResults
            /// (default 100, at most 500) a page. Without IncludeSpamTrash, messages in SPAM or
            /// TRASH are left out unless LabelIds asks for them. Q takes "after:" and "before:"
            /// terms (seconds since 1970, or yyyy/MM/dd).
            /// </summary>
            public class ListRequest
            {
                private readonly BaseClientService.Initializer m_Initializer;
                private readonly string m_UserId;

                public ListRequest(BaseClientService.Initializer initializer, string userId)
                {
                    m_Initializer = initializer;
                    m_UserId = userId;
                }

                public virtual Repeatable<string> LabelIds { get; set; }
                public virtual string Q { get; set; }
                public virtual long? MaxResults { get; set; }
                public virtual string PageToken { get; set; }
                public virtual bool? IncludeSpamTrash { get; set; }

                public virtual ListMessagesResponse Execute()
                {
                    var mailbox = Mailbox.Open(m_Initializer, m_UserId);
                    var wanted = LabelIds?.Where(l => l != null).ToList() ?? new List<string>();
                    long? after = null, before = null;
                    foreach (var term in (Q ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (term.StartsWith("after:", StringComparison.OrdinalIgnoreCase))
                            after = SearchDate(term.Substring(6));
                        else if (term.StartsWith("before:", StringComparison.OrdinalIgnoreCase))
                            before = SearchDate(term.Substring(7));
                        else
                            throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "The search term " + term + " is not supported here (only after: and before:).");
                    }
                    if (MaxResults > 500)
                        throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "Invalid maxResults.");

                    var found = mailbox.AllMessages()
                        .Where(m => wanted.All(m.LabelIds.Contains))
                        .Where(m => IncludeSpamTrash == true || wanted.Contains("SPAM") || wanted.Contains("TRASH")
                                    || !(m.LabelIds.Contains("SPAM") || m.LabelIds.Contains("TRASH")))
                        .Where(m => (after == null || m.InternalDate >= after * 1000) && (before == null || m.InternalDate < before * 1000))
                        .OrderByDescending(m => m.InternalDate).ThenBy(m => m.Id, StringComparer.Ordinal)
                        .ToList();
                    var page = LocalAccount.Page(Mailbox.Service, found, (int?)MaxResults, 100, PageToken, out string next);
                    return new ListMessagesResponse
                    {
                        Messages = page.Count > 0 ? page.Select(m => new Message { Id = m.Id, ThreadId = m.ThreadId }).ToList() : null,
                        NextPageToken = next,
                        ResultSizeEstimate = found.Count
                    };
                }

                private static long SearchDate(string value)
                {
                    if (long.TryParse(value, out long seconds))
                        return seconds;
                    if (DateTime.TryParseExact(value, "yyyy/M/d", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime date))
                        return new DateTimeOffset(date).ToUnixTimeSeconds();
                    throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "Invalid date " + value + ".");
                }
            }

            /// <summary>Reads a message: Format Raw gives its MIME text too, Minimal all else.</summary>
            public class GetRequest
            {
                private readonly BaseClientService.Initializer m_Initializer;
                private readonly string m_UserId, m_Id;

                public GetRequest(BaseClientService.Initializer initializer, string userId, string id)
                {
                    m_Initializer = initializer;
                    m_UserId = userId;
                    m_Id = id;
                }

                public virtual FormatEnum? Format { get; set; }

                public enum FormatEnum
                {
                    Minimal,
                    Full,
                    Raw,
                    Metadata
                }

                public virtual Message Execute()
                {
                    if (Format != FormatEnum.Raw && Format != FormatEnum.Minimal)
                        throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "Only the raw and minimal formats are served here.");
                    var mailbox = Mailbox.Open(m_Initializer, m_UserId);
                    string file = mailbox.MessageFile(m_Id);
                    var message = mailbox.Describe(file);
                    if (Format == FormatEnum.Raw)
                        message.Raw = Convert.ToBase64String(File.ReadAllBytes(file)).Replace('+', '-').Replace('/', '_');
                    return message;
                }
            }

            /// <summary>
            /// Files a message (Raw, base64url or base64) under its first label that is not a mark;
            /// the labels must exist.
            /// </summary>
            public class InsertRequest
            {
                private readonly BaseClientService.Initializer m_Initializer;
                private readonly Message m_Body;
                private readonly string m_UserId;

                public InsertRequest(BaseClientService.Initializer initializer, Message body, string userId)
                {
                    m_Initializer = initializer;
                    m_Body = body;
                    m_UserId = userId;
                }

                public virtual Message Execute()
                {
                    var mailbox = Mailbox.Open(m_Initializer, m_UserId);
                    if (string.IsNullOrEmpty(m_Body?.Raw))
                        throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "A message needs its raw MIME text.");
                    string base64 = m_Body.Raw.Replace('-', '+').Replace('_', '/').TrimEnd('=');
                    byte[] mime;
                    try
                    {
                        mime = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
                    }
                    catch (FormatException)
                    {
                        throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "Invalid value for ByteString");
                    }
                    var known = mailbox.Labels().Select(l => l.Id).ToList();
                    var labels = (m_Body.LabelIds ?? new List<string>()).Distinct().ToList();
                    foreach (var label in labels)
                    {
                        if (label == null || !known.Contains(label))
                            throw LocalAccount.Error(Mailbox.Service, HttpStatusCode.BadRequest, "Invalid label: " + label);
                    }
                    string filedUnder = labels.FirstOrDefault(l => !Mailbox.MarkLabels.Contains(l));
                    string id = LocalAccount.NewId();
                    string folder = filedUnder == null ? mailbox.Folder : mailbox.LabelFolder(filedUnder);
                    Directory.CreateDirectory(folder);
                    string file = Path.Combine(folder, id + ".eml");
                    File.WriteAllBytes(file, mime);
                    var others = labels.Where(l => l != filedUnder).ToList();
                    if (others.Count > 0 || m_Body.ThreadId != null)
                        LocalAccount.Write(Path.ChangeExtension(file, ".json"), new Message { LabelIds = others.Count > 0 ? others : null, ThreadId = m_Body.ThreadId });
                    return mailbox.Describe(file);
                }
            }
        }
    }

    /// <summary>The mailbox folder of one user.</summary>
    internal class Mailbox
    {
        public const string Service = "gmail";

        private static readonly string[] SystemLabels =
        {
            "INBOX", "SENT", "DRAFT", "SPAM", "TRASH", "IMPORTANT", "STARRED", "UNREAD", "CHAT",
            "CATEGORY_PERSONAL", "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_UPDATES", "CATEGORY_FORUMS"
        };

        /// <summary>Labels that mark a message and hold none.</summary>
        public static readonly string[] MarkLabels = { "IMPORTANT", "STARRED", "UNREAD" };

        public string Folder { get; private set; }

        /// <summary>Opens the mailbox of userId: "me" is the signed-in user.</summary>
        public static Mailbox Open(BaseClientService.Initializer initializer, string userId)
        {
            string user = string.IsNullOrEmpty(userId) || userId == "me" ? LocalAccount.SignedInUser(Service, initializer) : userId;
            return new Mailbox { Folder = Path.Combine(LocalAccount.UserFolder(Service, user), "gmail") };
        }

        public static bool IsSystem(string name)
        {
            return SystemLabels.Contains(name);
        }

        public string LabelFolder(string name)
        {
            return Path.Combine(new[] { Folder }.Concat(name.Split('/')).ToArray());
        }

        public List<Label> Labels()
        {
            var labels = SystemLabels.Select(id => new Label { Id = id, Name = id, Type = "system" }).ToList();
            if (Directory.Exists(Folder))
            {
                labels.AddRange(Directory.GetDirectories(Folder, "*", SearchOption.AllDirectories)
                    .Select(d => Path.GetRelativePath(Folder, d).Replace('\\', '/'))
                    .Where(name => !IsSystem(name))
                    .OrderBy(name => name, StringComparer.Ordinal)
                    .Select(name => new Label { Id = name, Name = name, Type = "user" }));
            }
            return labels;
        }

        public string MessageFile(string id)
        {
            string file = string.IsNullOrEmpty(id) || id.IndexOfAny(new[] { '/', '\\', '*', '?' }) >= 0 || !Directory.Exists(Folder) ? null
                : Directory.GetFiles(Folder, id + ".eml", SearchOption.AllDirectories).FirstOrDefault();
            return file ?? throw LocalAccount.Error(Service, HttpStatusCode.NotFound, "Requested entity was not found.");
        }

        public List<Message> AllMessages()
        {
            return Directory.Exists(Folder)
                ? Directory.GetFiles(Folder, "*.eml", SearchOption.AllDirectories).Select(Describe).ToList()
                : new List<Message>();
        }

        /// <summary>A message's id, labels, thread, size and date, without its content.</summary>
        public Message Describe(string file)
        {
            string id = Path.GetFileNameWithoutExtension(file);
            string label = Path.GetRelativePath(Folder, Path.GetDirectoryName(file)).Replace('\\', '/');
            string sidecar = Path.ChangeExtension(file, ".json");
            var extra = File.Exists(sidecar) ? LocalAccount.Read<Message>(sidecar) : new Message();
            var labels = new List<string>();
            if (label != ".")
                labels.Add(label);
            labels.AddRange((extra.LabelIds ?? new List<string>()).Where(l => !labels.Contains(l)));

            DateTimeOffset date = File.GetLastWriteTimeUtc(file);
            using (var stream = File.OpenRead(file))
            {
                try
                {
                    string header = HeaderList.Load(stream)["Date"];
                    if (header != null && DateUtils.TryParse(header, out DateTimeOffset sent))
                        date = sent;
                }
                catch (FormatException)
                {
                }
            }
            return new Message
            {
                Id = id,
                ThreadId = extra.ThreadId ?? id,
                LabelIds = labels,
                SizeEstimate = (int)Math.Min(int.MaxValue, new FileInfo(file).Length),
                InternalDate = date.ToUnixTimeMilliseconds()
            };
        }
    }
}
