// Stand-in for Chilkat.Imap, Chilkat.MessageSet and Chilkat.Mailboxes (Chilkat is not served here).
// Written from the IMAP provider's calls: each call is handed on to MailKit's ImapClient. A call
// that fails returns false or null and leaves the reason in LastErrorText.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace Chilkat
{
    public class Imap
    {
        private readonly ImapClient m_Client;
        private IMailFolder m_Selected;

        public Imap()
        {
            m_Client = new ImapClient();
            // Server certificates are taken as they come, as the replaced client did by default.
            m_Client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        public int Port { get; set; } = 143;

        /// <summary>When true, fetching a message leaves its \Seen flag as it was.</summary>
        public bool PeekMode { get; set; }

        public string LastErrorText { get; private set; } = string.Empty;

        public string ConnectedToHost { get; private set; } = string.Empty;

        public string SelectedMailbox
        {
            get { return m_Selected?.FullName ?? string.Empty; }
        }

        #region Connection

        /// <summary>Connects to the host on Port: TLS at once on 993, else STARTTLS when offered.</summary>
        public bool Connect(string hostname)
        {
            return Run(() =>
            {
                if (m_Client.IsConnected)
                    m_Client.Disconnect(true);
                m_Selected = null;
                m_Client.Connect(hostname, Port, SecureSocketOptions.Auto);
                ConnectedToHost = hostname;
                return true;
            });
        }

        public bool Login(string login, string password)
        {
            return Run(() =>
            {
                m_Client.Authenticate(login, password);
                return true;
            });
        }

        public bool IsConnected()
        {
            return m_Client.IsConnected;
        }

        public bool IsLoggedIn()
        {
            return m_Client.IsAuthenticated;
        }

        public bool Logout()
        {
            return Run(() =>
            {
                if (m_Client.IsConnected)
                    m_Client.Disconnect(true);
                m_Selected = null;
                return true;
            });
        }

        #endregion

        #region Mailboxes

        public bool SelectMailbox(string mailbox)
        {
            return Run(() =>
            {
                var folder = m_Client.GetFolder(mailbox);
                folder.Open(FolderAccess.ReadWrite);
                m_Selected = folder;
                return true;
            });
        }

        /// <summary>Closes the selected mailbox (expunging deleted messages) when it is the one named.</summary>
        public bool CloseMailbox(string mailbox)
        {
            return Run(() =>
            {
                if (m_Selected == null || m_Selected.FullName != mailbox)
                    throw new InvalidOperationException("The mailbox " + mailbox + " is not selected.");
                m_Selected.Close(true);
                m_Selected = null;
                return true;
            });
        }

        /// <summary>Creates the mailbox and any missing parent, the path split on the server's separator.</summary>
        public bool CreateMailbox(string mailbox)
        {
            return Run(() =>
            {
                var personal = m_Client.PersonalNamespaces[0];
                var folder = m_Client.GetFolder(personal);
                foreach (var name in mailbox.Split(personal.DirectorySeparator))
                {
                    try
                    {
                        folder = folder.GetSubfolder(name);
                    }
                    catch (FolderNotFoundException)
                    {
                        folder = folder.Create(name, true);
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Lists the mailboxes whose full name matches reference + wildcarded name, where "*"
        /// matches anything and "%" anything but the hierarchy separator.
        /// </summary>
        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            return Run(() =>
            {
                var personal = m_Client.PersonalNamespaces[0];
                string separator = Regex.Escape(personal.DirectorySeparator.ToString());
                var pattern = new Regex("^" + string.Concat((reference + wildcardedMailbox).Select(c =>
                    c == '*' ? ".*" : c == '%' ? "[^" + separator + "]*" : Regex.Escape(c.ToString()))) + "$");
                var names = m_Client.GetFolders(personal, StatusItems.None, false)
                    .Select(f => f.FullName)
                    .Where(n => pattern.IsMatch(n))
                    .ToList();
                return new Mailboxes(names);
            });
        }

        #endregion

        #region Messages

        /// <summary>Searches the selected mailbox with IMAP search criteria, for UIDs or sequence numbers.</summary>
        public MessageSet Search(string criteria, bool bUid)
        {
            return Run(() =>
            {
                var folder = SelectedFolder();
                IList<UniqueId> uids = ((ImapFolder)folder).Search(criteria).UniqueIds;
                var set = new MessageSet();
                if (bUid)
                {
                    foreach (var uid in uids)
                        set.InsertId((int)uid.Id);
                }
                else if (uids.Count > 0)
                {
                    foreach (var summary in folder.Fetch(uids, MessageSummaryItems.UniqueId))
                        set.InsertId(summary.Index + 1);
                }
                return set;
            });
        }

        /// <summary>
        /// Fetches one message of the selected mailbox by UID or sequence number. The mail carries
        /// a "ckx-imap-seen" header field (YES or NO) with the \Seen flag it had on the server.
        /// </summary>
        public Email FetchSingle(int id, bool bUid)
        {
            return Run(() =>
            {
                var folder = SelectedFolder();
                var summary = bUid
                    ? folder.Fetch(new[] { new UniqueId((uint)id) }, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags).FirstOrDefault()
                    : folder.Fetch(id - 1, id - 1, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags).FirstOrDefault();
                if (summary == null)
                    throw new InvalidOperationException("No message " + id + " in " + folder.FullName + ".");

                bool seen = summary.Flags.HasValue && summary.Flags.Value.HasFlag(MessageFlags.Seen);
                var message = folder.GetMessage(summary.UniqueId);
                if (!PeekMode && !seen)
                    folder.AddFlags(summary.UniqueId, MessageFlags.Seen, true);

                var mail = new Email(message);
                mail.AddHeaderField("ckx-imap-seen", seen ? "YES" : "NO");
                return mail;
            });
        }

        /// <summary>Appends a message given as MIME text to a mailbox with the given internal date.</summary>
        public bool AppendMimeWithDate(string mailbox, string mimeText, DateTime internalDate)
        {
            return Run(() =>
            {
                var folder = m_Client.GetFolder(mailbox);
                MimeMessage message;
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(mimeText)))
                    message = MimeMessage.Load(stream);
                folder.Append(new AppendRequest(message, MessageFlags.None, new DateTimeOffset(internalDate)));
                return true;
            });
        }

        /// <summary>
        /// Sends a raw command. Only SEARCH and UID SEARCH are taken; the answer is given as the
        /// server's untagged SEARCH line followed by the tagged completion.
        /// </summary>
        public string SendRawCommand(string command)
        {
            var match = Regex.Match(command ?? string.Empty, @"^\s*(UID\s+)?SEARCH\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                LastErrorText = "Only SEARCH and UID SEARCH can be sent as raw commands.";
                return null;
            }
            var set = Search(match.Groups[2].Value.Trim(), match.Groups[1].Success);
            if (set == null)
                return null;
            var reply = new StringBuilder("* SEARCH");
            for (int i = 0; i < set.Count; i++)
                reply.Append(' ').Append(set.GetId(i));
            return reply.Append("\r\naaab OK SEARCH completed\r\n").ToString();
        }

        private IMailFolder SelectedFolder()
        {
            if (m_Selected == null || !m_Selected.IsOpen)
                throw new InvalidOperationException("No mailbox is selected.");
            return m_Selected;
        }

        #endregion

        private T Run<T>(Func<T> call)
        {
            LastErrorText = string.Empty;
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return default(T);
            }
        }
    }

    /// <summary>A set of message UIDs or sequence numbers, without repeats.</summary>
    public class MessageSet
    {
        private readonly List<int> m_Ids = new List<int>();

        public int Count
        {
            get { return m_Ids.Count; }
        }

        public int GetId(int index)
        {
            return index >= 0 && index < m_Ids.Count ? m_Ids[index] : -1;
        }

        public void InsertId(int id)
        {
            if (!m_Ids.Contains(id))
                m_Ids.Add(id);
        }
    }

    /// <summary>The mailbox names a LIST answered with.</summary>
    public class Mailboxes
    {
        private readonly List<string> m_Names;

        internal Mailboxes(List<string> names)
        {
            m_Names = names;
        }

        public int Count
        {
            get { return m_Names.Count; }
        }

        public string GetName(int index)
        {
            return index >= 0 && index < m_Names.Count ? m_Names[index] : null;
        }
    }
}
