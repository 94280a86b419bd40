/*
 * Moves mail and mailboxes between a caller and an IMAP server through a Chilkat Imap client held
 * by the base provider. Each server call is wrapped in a lambda and passed to
 * IMAPHelper.InvokeApiCall with this provider and its client, and failures surface as a
 * ProviderException carrying ErrorCode.InternalError. A single message is found by a Message-ID
 * header search and fetched by UID. Batches go through EmailIterator, which runs one search in
 * Initialize and then fetches one page of UIDs per GetPageData call. Uploads append raw MIME to a
 * named mailbox, FolderIterator returns every mailbox in one page after dropping or renaming some
 * per host, and WriteFolder creates a new mailbox on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrinoVex.Web.Common;
using System.Globalization;

namespace PrinoVex.Web.IMAP
{
    /// <summary>
    /// The ImapClient, UserEmailID, Authenticator and ProviderResourceContext used here are
    /// inherited, so the nested iterators reach the connection through their Context reference
    /// instead of holding their own.
    /// </summary>
    public class EmailProvider : IMAPBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        #region Message IO from IMAP Server

        /// <summary>
        /// Looks up one message by its Message-ID in mailbox ProviderSelect.ParentID and returns it
        /// as an EmailItem, or null if the fetch yields no email. An empty search throws inside the
        /// try, so the caller sees that error wrapped again as a read error.
        /// </summary>
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                EmailItem item = null;

                // Both lambdas are only built here; they run below, and only when the client has a
                // different mailbox selected.
                InvokeApi<bool> CloseInbox = () => ImapClient.CloseMailbox(ImapClient.SelectedMailbox.ToString());
                InvokeApi<bool> SelectMailbox = () => ImapClient.SelectMailbox(ProviderSelect.ParentID);

                SetPeekModeForIMAPClient();

                // ItemID is held without angle brackets, so they are added back for the search;
                // for ItemID abc@host the criteria read HEADER Message-ID <abc@host>.
                var SerachCriteria = "HEADER Message-ID " + "<" + ProviderSelect.ItemID + ">";

                // Switching mailboxes closes the current one first; when ParentID is already
                // selected, neither call is made.
                if (ImapClient.SelectedMailbox != ProviderSelect.ParentID)
                {
                    IMAPHelper.InvokeApiCall(CloseInbox, this, ImapClient);
                    IMAPHelper.InvokeApiCall(SelectMailbox, this, ImapClient);
                }

                // The true argument makes the search return UIDs rather than sequence numbers,
                // which matches the UID fetch below.
                InvokeApi<Chilkat.MessageSet> SearchUID = () => ImapClient.Search(SerachCriteria, true);

                var MessageSet = IMAPHelper.InvokeApiCall(SearchUID, this, ImapClient);

                Chilkat.Email mail;

                if (MessageSet != null && MessageSet.Count > 0)
                {
                    // Only the first match is fetched; if several messages share the Message-ID,
                    // the others are ignored.
                    InvokeApi<Chilkat.Email> FetchSingleMail = () => ImapClient.FetchSingle(MessageSet.GetId(0), true);

                    mail = IMAPHelper.InvokeApiCall(FetchSingleMail, this, ImapClient);

                    if (mail != null)
                    {
                        // Read state comes from the ckx-imap-seen header of the fetched email,
                        // compared after lowercasing, so Yes or YES also count as read.
                        string readMarker = mail.GetHeaderField("ckx-imap-seen");
                        // The brackets are trimmed so the returned ItemID has the same bare form
                        // the search took as input.
                        string id = mail.GetHeaderField("Message-ID")?.Trim(new char[] { '<', '>' });
                        string rawContent = mail.GetMime();

                        // ItemDateTime is parsed from the email's date string with DateTime.Parse,
                        // so an unparseable date throws and is reported as a read error.
                        item = new EmailItem(UserEmailID, mail)
                        {
                            ParentItemID = ProviderSelect.ParentID,
                            SizeEstimate = mail.Size,
                            ItemName = mail.Subject.ToString(),
                            Raw = rawContent,
                            IsRead = readMarker?.ToLower() == "yes",
                            ItemID = id,
                            ItemDateTime = DateTime.Parse(mail.EmailDateStr)
                        };
                    }
                }
                else
                {
                    throw new ProviderException("MessageSet is Null or Empty", new Error(ErrorCode.InternalError, new Exception()));
                }

                return item;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting read email item", new Error(ErrorCode.InternalError, ex));
            }
        }

        /// <summary>
        /// Returns an iterator that has already run its search; the caller then pulls pages through
        /// GetPageData and HasNextPage.
        /// </summary>
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            try
            {
                EmailIterator emailPageIterator = new EmailIterator(this);

                // Initialize stores the query and fills the UID list, so a failed search surfaces
                // here rather than on the first page.
                emailPageIterator.Initialize(ProviderQuery);

                return emailPageIterator;

            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting read email in batch", new Error(ErrorCode.InternalError, ex));
            }
        }

        /// <summary>
        /// Batch upload is not offered; callers upload one EmailItem at a time through the
        /// single-item overload.
        /// </summary>
        public override Dictionary<string, EmailItem> Write(List<EmailItem> Items)
        {
            throw new NotSupportedException();
        }

        // Single Upload Mail raw content
        public override EmailItem Write(EmailItem emailItem)
        {
            EmailItem item = null;
            try
            {
                // ParentItemID names the target mailbox, and ItemDateTime is passed as the append
                // date so the stored message keeps the item's date.
                InvokeApi<bool> AppendMimeWithDate = () => ImapClient.AppendMimeWithDate(emailItem.ParentItemID, emailItem.Raw, emailItem.ItemDateTime);

                IMAPHelper.InvokeApiCall(AppendMimeWithDate, this, ImapClient);

                // Only the ID, date, name, parent and read flag are set from the input in this
                // initializer.
                item = new EmailItem(UserEmailID, item)
                {
                    ItemID = emailItem.ItemID,
                    ItemDateTime = emailItem.ItemDateTime,
                    ItemName = emailItem.ItemName,
                    ParentItemID = emailItem.ParentItemID,
                    IsRead = emailItem.IsRead
                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting Write email in batch", new Error(ErrorCode.InternalError, ex));
            }

            return item;
        }

        #endregion Message IO from IMAP Server

        #region Folder IO from IMAP Server

        /// <summary>
        /// Reading one folder by ID is not offered; folders come only from the listing iterator.
        /// </summary>
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// FolderIterator lists all mailboxes in one GetPageData call and its Initialize does no
        /// work, so the query is not applied to the listing.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            try
            {
                FolderIterator folderPageIterator = new FolderIterator(this);
                Chilkat.Imap context = ImapClient;
                folderPageIterator.Initialize(ProviderQuery);

                return folderPageIterator;

            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting read folders in batch", new Error(ErrorCode.InternalError, ex));
            }
        }

        /// <summary>
        /// Creates a mailbox at LabelItem.Path and echoes the input's fields back, with FolderType
        /// set to CustomLabel whatever the input held.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem LabelItem)
        {
            FolderItem item = null;
            try
            {
                InvokeApi<bool> CreateMailbox = () => ImapClient.CreateMailbox(LabelItem.Path);

                IMAPHelper.InvokeApiCall(CreateMailbox, this, ImapClient);

                item = new FolderItem(UserEmailID, null)
                {
                    ItemID = LabelItem.ItemID,
                    Path = LabelItem.Path,
                    ItemName = LabelItem.ItemName,
                    ItemDateTime = LabelItem.ItemDateTime,
                    FolderType = FolderType.CustomLabel,
                    ParentItemID = LabelItem?.ParentItemID,
                };

            }
            catch (Exception ex)
            {
                throw new ProviderException("WriteFolder Error", new Error(ErrorCode.InternalError, ex));
            }
            return item;
        }

        #endregion Folder IO from IMAP Server

        #region Internal Methods

        /// <summary>
        /// Asks the Authenticator to refresh its token and passes back its result.
        /// </summary>
        private bool ReAuthenticateService()
        {
            return Authenticator.RefreshToken();
        }

        #endregion Internal Methods

        #region Iterator Classes

        /// <summary>
        /// Pages through the UIDs found by one search in a single mailbox. The call order is
        /// Initialize, then GetPageData for the current page, then HasNextPage, which moves to the
        /// next page before reporting whether that page holds any UIDs.
        /// </summary>
        public class EmailIterator : BasePageIterator<EmailItem>
        {
            private readonly EmailProvider Context;

            /// <summary>
            /// Set by Initialize; ParentID picks the mailbox and PageSize the page length.
            /// </summary>
            ProviderQuery ProviderQuery;

            /// <summary>
            /// UIDs matched by Initialize; when it stays null, every page is empty and HasNextPage
            /// returns false.
            /// </summary>
            Chilkat.MessageSet UIDList;

            /// <summary>
            /// Zero-based page number, advanced only by HasNextPage.
            /// </summary>
            int PageIndex;

            /// <summary>
            /// Makes ProviderQuery.ParentID the selected mailbox, closing the current one first,
            /// and does nothing when it is already selected. It reads ProviderQuery, so it works
            /// only after Initialize has stored the query.
            /// </summary>
            public void SelectedMailbox()
            {
                if (Context.ImapClient.SelectedMailbox != ProviderQuery.ParentID)
                {
                    InvokeApi<string> CloseInboxIterator = () => Context.ImapClient.CloseMailbox(Context.ImapClient.SelectedMailbox).ToString();
                    InvokeApi<string> SelectMailboxIterator = () => Context.ImapClient.SelectMailbox(ProviderQuery.ParentID).ToString();

                    IMAPHelper.InvokeApiCall(CloseInboxIterator, Context, Context.ImapClient);
                    IMAPHelper.InvokeApiCall(SelectMailboxIterator, Context, Context.ImapClient);
                }
            }

            /// <summary>
            /// Copies the user and authenticator from the provider so the base iterator carries the
            /// same identity.
            /// </summary>
            public EmailIterator(EmailProvider Context)
            {
                try
                {
                    this.Context = Context;
                    this.UserEmailID = Context.UserEmailID;
                    this.Authenticator = Context.Authenticator;

                }
                catch (Exception ex)
                {
                    throw new ProviderException("EmailIterator constructor", new Error(ErrorCode.InternalError, ex));
                }
            }

            /// <summary>
            /// Fetches the UIDs in slots PageIndex*PageSize up to (PageIndex+1)*PageSize, stopping
            /// at the end of the list; with PageSize 50 and 120 UIDs, page 2 covers slots 100 to
            /// 119. Emails that come back null are left out, so a page can hold fewer items than
            /// slots.
            /// </summary>
            public override List<EmailItem> GetPageData()
            {
                try
                {
                    List<EmailItem> EmailItemList = new List<EmailItem>();

                    if (UIDList != null)
                    {
                        for (int index = PageIndex * ProviderQuery.PageSize; index < (PageIndex + 1) * ProviderQuery.PageSize && index < UIDList.Count; index++)
                        {
                            InvokeApi<Chilkat.Email> FetchMailIterator = () =>
                            {
                                // Selection is repeated inside each fetch so it runs on ParentID
                                // even if another mailbox was selected on the shared client in
                                // between.
                                SelectedMailbox();
                                return Context.ImapClient.FetchSingle(UIDList.GetId(index), true);
                            };

                            Chilkat.Email mail = IMAPHelper.InvokeApiCall(FetchMailIterator, Context, Context.ImapClient);

                            if (mail != null)
                            {
                                string readMarker = mail.GetHeaderField("ckx-imap-seen");
                                string id = mail.GetHeaderField("Message-ID")?.Trim(new char[] { '<', '>' });
                                string rawContent = mail.GetMime();

                                // Subject is null-checked here, and IsPartialData is set false
                                // because the full MIME is loaded into Raw.
                                EmailItemList.Add(new EmailItem(Context.UserEmailID, mail)
                                {
                                    ParentItemID = ProviderQuery.ParentID,
                                    SizeEstimate = mail.Size,
                                    ItemName = mail.Subject?.ToString(),
                                    Raw = rawContent,
                                    IsRead = readMarker?.ToLower() == "yes",
                                    ItemID = id,
                                    IsPartialData = false,
                                    ItemDateTime = DateTime.Parse(mail.EmailDateStr)
                                });
                            }
                        }
                    }

                    return EmailItemList;

                }
                catch (Exception ex)
                {
                    throw new ProviderException("EmailIterator GetPageData", new Error(ErrorCode.InternalError, ex));
                }
            }

            /// <summary>
            /// Advances PageIndex first, then checks whether the new page starts inside the list;
            /// with 120 UIDs and PageSize 50, successive calls return true, true, false as
            /// PageIndex becomes 1, 2, 3. Each call moves a page, so calling it twice skips one.
            /// </summary>
            public override bool HasNextPage()
            {
                PageIndex++;
                return PageIndex * ProviderQuery.PageSize < UIDList?.Count;
            }

            /// <summary>
            /// Stores the query, builds the date criteria, selects the mailbox and runs one search
            /// that fills UIDList; it returns true when no error occurs and rethrows any failure as
            /// a ProviderException.
            /// </summary>
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                this.ProviderQuery = ProviderQuery;

                try
                {
                    //Get List of Message Ids

                    string string300 = ProviderQuery.From?.Day + "-" + ProviderQuery.From?.ToString("MMM", CultureInfo.InvariantCulture) + "-" + ProviderQuery.From?.Year;
                    // To is moved one day on because the IMAP BEFORE keys exclude the given day; a
                    // To of 10 March gives 11-Mar-2020, so mail from 10 March still matches.
                    DateTime? dayAfterTo = ProviderQuery.To?.AddDays(1);
                    // Dates must be in IMAP "d-MMM-yyyy" form, such as "6-Mar-2020". "MMM" uses
                    // the invariant culture, so month abbreviations are always the English ones.
                    // If From or To is null, that bound is left out; with neither, all mail matches.
                    string string600 = dayAfterTo?.Day + "-" + dayAfterTo?.ToString("MMM", CultureInfo.InvariantCulture) + "-" + dayAfterTo?.Year;

                    // Joins a since keyword and a before keyword with their dates; the Trim
                    // removes the leading space left when only To is set, and an empty result
                    // becomes ALL. For 6 to 10 March 2020 with SENTSINCE and SENTBEFORE it yields
                    // SENTSINCE 6-Mar-2020 SENTBEFORE 11-Mar-2020.
                    string Criteria(string Since, string Before)
                    {
                        string criteria = ((ProviderQuery.From == null ? "" : Since + " " + string300) + (dayAfterTo == null ? "" : " " + Before + " " + string600)).Trim();
                        return criteria.Length == 0 ? "ALL" : criteria;
                    }

                    // SENTSINCE and SENTBEFORE compare against each message's Date header.
                    string Searchcriteria = Criteria("SENTSINCE", "SENTBEFORE");

                    Context.SetPeekModeForIMAPClient();

                    SelectedMailbox();

                    // For these two hosts the search is sent as a raw UID SEARCH using SINCE and
                    // BEFORE, which compare the server's internal date instead of the Date header,
                    // and the reply is parsed here instead of through Search.
                    if (Context.ImapClient.ConnectedToHost == "imap.mail.yahoo.com" || Context.ImapClient.ConnectedToHost == "imap.aol.com")
                    {
                        Searchcriteria = "UID SEARCH " + Criteria("SINCE", "BEFORE");

                        InvokeApi<string> SendRawCMDIterator = () =>
                        {
                            SelectedMailbox();
                            return Context.ImapClient.SendRawCommand(Searchcriteria);
                        };

                        string search = IMAPHelper.InvokeApiCall(SendRawCMDIterator, Context, Context.ImapClient);


                        if (search != null)
                        {
                            // Only the first response line is kept and the untagged prefix
                            // removed; a reply starting * SEARCH 4 9 12 leaves 4 9 12, giving UIDs
                            // 4, 9 and 12, while a reply with no matches leaves an empty set.
                            search = search.Substring(0, search.IndexOf("\r"));
                            search = search.Replace("* SEARCH", "").Trim();

                            List<string> UIDs = search.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                       .ToList();

                            // A new set replaces any earlier list; when the raw reply is null,
                            // UIDList keeps its previous value.
                            UIDList = new Chilkat.MessageSet();

                            foreach (string id in UIDs)
                            {
                                UIDList.InsertId(int.Parse(id));
                            }
                        }

                        // Returning here keeps the generic Search below from running for these
                        // hosts.
                        return true;
                    }


                    // As with fetches, the mailbox is reselected inside the call so the search
                    // runs on ParentID.
                    InvokeApi<Chilkat.MessageSet> SearchIterator = () =>
                    {
                        SelectedMailbox();
                        return Context.ImapClient.Search(Searchcriteria, true);
                    };

                    UIDList = IMAPHelper.InvokeApiCall(SearchIterator, Context, Context.ImapClient);

                    return true;

                }
                catch (Exception ex)
                {
                    throw new ProviderException("EmailIterator Initialize", new Error(ErrorCode.InternalError, ex));
                }
            }
        }

        /// <summary>
        /// Delivers the whole mailbox list as a single page: Initialize ignores its query and
        /// HasNextPage returns false.
        /// </summary>
        public class FolderIterator : BasePageIterator<FolderItem>
        {
            private readonly EmailProvider Context;

            public FolderIterator(EmailProvider Context)
            {
                try
                {
                    this.Context = Context;
                    this.UserEmailID = Context.UserEmailID;
                }
                catch (Exception ex)
                {
                    throw new ProviderException("FolderIterator Constructor", new Error(ErrorCode.InternalError, ex));
                }
            }

            /// <summary>
            /// Lists mailboxes with an empty reference and the * pattern, filters and renames them
            /// by host unless ProcessAllFolders is set, and builds one FolderItem per remaining
            /// name.
            /// </summary>
            public override List<FolderItem> GetPageData()
            {
                try
                {
                    // When true, no host rule skips or renames anything, and every listed path
                    // except the bare [Gmail] container is returned.
                    bool ProcessAllFolders = Context.ProviderResourceContext.ProcessAllFolders;
                    string ConnectedHost = Context.ImapClient.ConnectedToHost;
                    List<FolderItem> MailboxList = new List<FolderItem>();


                    string wildcardedMailbox = "*";
                    string refName = "";

                    InvokeApi<Chilkat.Mailboxes> ListMailboxes = () => Context.ImapClient.ListMailboxes(refName, wildcardedMailbox);

                    Chilkat.Mailboxes mailboxes = IMAPHelper.InvokeApiCall(ListMailboxes, Context, Context.ImapClient);

                    for (int index = 0; index < mailboxes.Count; index++)
                    {
                        string path = mailboxes.GetName(index);
                        string ItemName = null;
                        string ItemPath = null;

                        // Host names are lowercased before comparison, so the server's casing of
                        // its host name does not matter.
                        if (ConnectedHost.ToLower() == "imap.gmail.com")
                        {
                            // Unless all folders are requested, Gmail's All Mail and Trash folders
                            // are skipped.
                            if (
                                (!ProcessAllFolders && 
                                    (
                                        path == "[Gmail]/All Mail" ||  
                                        path == "[Gmail]/All Mail" || 
                                        path == "[Gmail]/Trash"
                                    )
                                )
                            )
                            {
                                continue;
                            }


                            if (path.StartsWith("[Gmail") && path != "[Gmail]")
                            { 
                                int slashIndex = path.LastIndexOf("/");
                                ItemName = path;
                                ItemPath = path.Substring(slashIndex + 1);
                            }
                        }
                        else
                        {
                            ItemName = path;
                            ItemPath = ItemName;
                        }
                        // Each later host block sets ItemName and ItemPath to the current path in
                        // its else branch, so the values reaching the FolderItem come from path as
                        // possibly renamed by one of these blocks.
                        if (!ProcessAllFolders && (ConnectedHost.ToLower() == "imap.zoho.in" || ConnectedHost.ToLower() == "imappro.zoho.com"))
                        {
                            if (path == "Trash")
                            {
                                continue;
                            }
                        }
                        else
                        {
                            ItemName = path;
                            ItemPath = ItemName;
                        }

                        if (
                            !ProcessAllFolders &&
                            (ConnectedHost.ToLower() == "imap.mail.me.com"))
                        {
                            if (path == "Deleted Messages")
                            {
                                continue;
                            }

                            // Archive is renamed to _Archive for both path and name; the ItemID
                            // built below maps it back to Archive.
                            if (path == "Archive")
                            {
                                path = "_Archive";
                                ItemName = path;
                                ItemPath = ItemName;
                            }
                        }
                        else
                        {
                            ItemName = path;
                            ItemPath = ItemName;
                        }

                        if (
                            !ProcessAllFolders &&
                            (ConnectedHost.ToLower() == "imap.mail.yahoo.com"))
                        {
                            if (path == "Trash")
                            {
                                continue;
                            }

                            if (path == "Archive")
                            {
                                path = "_Archive";
                                ItemName = path;
                                ItemPath = ItemName;
                            }
                        }
                        else
                        {
                            ItemName = path;
                            ItemPath = ItemName;
                        }

                        if (
                            !ProcessAllFolders &&
                            (ConnectedHost.ToLower() == "imap-mail.outlook.com" ||
                             ConnectedHost.ToLower() == "outlook.office365.com" ||
                             ConnectedHost.ToLower() == "imap-mail.outlook.com"))
                        {
                            // Deleted Items, Deleted and anything under Contacts/ or Calendar/ are
                            // skipped for these hosts.
                            if (path == "Deleted Items" ||
                                path == "Deleted" ||
                                path.StartsWith("Contacts/") ||
                                path.StartsWith("Calendar/"))
                            {
                                continue;
                            }

                            if (path == "Archive")
                            {
                                path = "_Archive";
                                ItemName = path;
                                ItemPath = ItemName;
                            }
                        }
                        else
                        {
                            ItemName = path;
                            ItemPath = ItemName;
                        }

                        if (
                            !ProcessAllFolders &&
                            (ConnectedHost.ToLower() == "imap.aol.com"))
                        {
                            if (path == "Trash")
                            {
                                continue;
                            }

                            if (path == "Archive")
                            {
                                path = "_Archive";
                                ItemName = path;
                                ItemPath = ItemName;
                            }
                        }
                        else
                        {
                            ItemName = path;
                            ItemPath = ItemName;
                        }


                        string ParentPath = null;

                        // A path with no slash is top level and gets the parent ROOT;
                        // Work/Projects/Alpha gets parent Work/Projects.
                        if (path.LastIndexOf("/") < 0)
                        {
                            ParentPath = "ROOT";
                        }
                        else
                        {
                            ParentPath = path.Substring(0, path.LastIndexOf("/"));
                        }

                        // The bare [Gmail] container is never emitted, though its children still
                        // name [Gmail] as their parent.
                        if (path != "[Gmail]")
                        {
                            // ItemID restores Archive for a renamed folder while Path keeps
                            // _Archive, and ItemName is the last path segment, so
                            // Work/Projects/Alpha is named Alpha.
                            MailboxList.Add(new FolderItem(UserEmailID, null)
                            {
                                ItemID = ItemName == "_Archive" ? "Archive" : ItemName,
                                Path = ItemPath,
                                ItemName = ItemName.Split('/').Last(),
                                ParentItemID = ParentPath,
                                FolderType = FolderType.CustomLabel
                            });
                        }
                    }

                    // Sorting by Path puts each parent before its children, since a parent path is
                    // a prefix of theirs.
                    MailboxList = MailboxList.OrderBy(x => x.Path).ToList();
                    // All Mail, when it was kept, is moved to the end of the list after every
                    // other folder.
                    FolderItem folder = MailboxList.FirstOrDefault(mailbox => mailbox.ItemID == "[Gmail]/All Mail");

                    if (folder != null)
                    {
                        MailboxList.Remove(folder);
                        MailboxList.Add(folder);
                    }

                    return MailboxList;

                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error getting email folder page data", new Error(ErrorCode.InternalError, ex));
                }
            }

            public override bool HasNextPage()
            {
                return false;
            }

            /// <summary>
            /// Nothing is prepared here; the listing happens entirely in GetPageData.
            /// </summary>
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                return true;
            }
        }
        #endregion Iterator Classes
    }
}
