using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using MimeKit;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// The user's Gmail mailbox: labels that file messages are the folders, messages are read and written as raw MIME.
    /// </summary>
    public class EmailProvider : GoogleBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// Labels that mark a message rather than file it; none of them is a message's folder.
        /// </summary>
        private static readonly string[] MarkLabels = { "IMPORTANT", "STARRED", "UNREAD" };

        public GmailService GmailServiceObj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<EmailItem> Initialize()
        {
            base.Initialize();
            GmailServiceObj = new GmailService(ServiceInitializer);
            return this;
        }

        /// <summary>
        /// Reads one message whole (its MIME text in Raw).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                var Request = GmailServiceObj.Users.Messages.Get(UserEmailID, ProviderSelect.ItemID);
                Request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;
                return ToEmailItem(Request.Execute(), ProviderSelect.ParentID);
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading email", Ex);
            }
        }

        /// <summary>
        /// The item of a message; its folder is the label it was listed under, else its first
        /// label that is not a mark. A message without Raw is partial data.
        /// </summary>
        private EmailItem ToEmailItem(Message Message, string ParentID)
        {
            var Labels = Message.LabelIds ?? new List<string>();
            return new EmailItem(UserEmailID, Message)
            {
                ItemID = Message.Id,
                ItemName = Message.Raw != null ? Subject(Message.Raw) : null,
                ParentItemID = ParentID ?? Labels.FirstOrDefault(Label => !MarkLabels.Contains(Label)),
                ThreadID = Message.ThreadId,
                SizeEstimate = Message.SizeEstimate ?? 0,
                ItemDateTime = Message.InternalDate != null ? DateTimeOffset.FromUnixTimeMilliseconds(Message.InternalDate.Value).UtcDateTime : default(DateTime),
                IsRead = !Labels.Contains("UNREAD"),
                IsDraft = Labels.Contains("DRAFT"),
                IsPartialData = Message.Raw == null
            };
        }

        private static string Subject(string Raw)
        {
            string Base64 = Raw.Replace('-', '+').Replace('_', '/').TrimEnd('=');
            byte[] Mime = Convert.FromBase64String(Base64.PadRight(Base64.Length + (4 - Base64.Length % 4) % 4, '='));
            using (var Stream = new MemoryStream(Mime))
            {
                return HeaderList.Load(Stream)[HeaderId.Subject];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            EmailIterator EmailIterator = new EmailIterator(this);
            EmailIterator.Initialize(ProviderQuery);
            return EmailIterator;
        }

        /// <summary>
        /// Pages through the messages of a label (ParentID; all mail without one) received
        /// between From and To. The items are partial: ids, labels, size and date.
        /// </summary>
        public class EmailIterator : BasePageIterator<EmailItem>
        {
            private readonly EmailProvider Context;
            private UsersResource.MessagesResource.ListRequest ListRequestObj;
            private ListMessagesResponse MessagesList;
            private string ParentID;

            public EmailIterator(EmailProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                ParentID = ProviderQuery.ParentID;
                ListRequestObj = Context.GmailServiceObj.Users.Messages.List(UserEmailID);
                if (!string.IsNullOrEmpty(ParentID))
                {
                    ListRequestObj.LabelIds = ParentID;
                }
                var Terms = new List<string>();
                if (ProviderQuery.From != null)
                    Terms.Add("after:" + new DateTimeOffset(ProviderQuery.From.Value.ToUniversalTime()).ToUnixTimeSeconds());
                if (ProviderQuery.To != null)
                    Terms.Add("before:" + new DateTimeOffset(ProviderQuery.To.Value.ToUniversalTime()).ToUnixTimeSeconds());
                ListRequestObj.Q = Terms.Count > 0 ? string.Join(" ", Terms) : null;
                ListRequestObj.MaxResults = ProviderQuery.PageSize;
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<EmailItem> GetPageData()
            {
                try
                {
                    if (MessagesList != null && MessagesList.NextPageToken != null)
                    {
                        ListRequestObj.PageToken = MessagesList.NextPageToken;
                    }
                    MessagesList = ListRequestObj.Execute();
                    return (MessagesList.Messages ?? new List<Message>()).Select(Listed =>
                    {
                        var Request = Context.GmailServiceObj.Users.Messages.Get(UserEmailID, Listed.Id);
                        Request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Minimal;
                        return Context.ToEmailItem(Request.Execute(), ParentID);
                    }).ToList();
                }
                catch (Exception Ex)
                {
                    throw Fail("Error getting email page data", Ex);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return MessagesList != null && MessagesList.NextPageToken != null;
            }
        }

        /// <summary>
        /// Puts the message (Raw) into the mailbox under its labels; empty labels are dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Write(EmailItem Item)
        {
            try
            {
                Message Message = (Message)Item.Item;
                Message Inserted = GmailServiceObj.Users.Messages.Insert(new Message
                {
                    Raw = Message.Raw,
                    LabelIds = Message.LabelIds?.Where(Label => !string.IsNullOrEmpty(Label)).Distinct().ToList()
                }, UserEmailID).Execute();
                EmailItem Written = ToEmailItem(Inserted, null);
                Written.ItemName = Item.ItemName;
                return Written;
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing email", Ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            try
            {
                var Labels = GmailServiceObj.Users.Labels.List(UserEmailID).Execute().Labels;
                Label Label = Labels.FirstOrDefault(l => l.Id == ProviderSelect.ItemID);
                if (Label == null)
                {
                    throw new InvalidArguementException("No label " + ProviderSelect.ItemID);
                }
                return ToFolderItem(Label, Labels);
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading email folder", Ex);
            }
        }

        /// <summary>
        /// A label as a folder: a nested label ("A/B") has the label of its parent name as parent.
        /// </summary>
        private FolderItem ToFolderItem(Label Label, IList<Label> Labels)
        {
            int Slash = Label.Name.LastIndexOf('/');
            return new FolderItem(UserEmailID, Label)
            {
                ItemID = Label.Id,
                ItemName = Label.Name,
                Path = Label.Name,
                ParentItemID = Slash > 0 ? Labels.FirstOrDefault(l => l.Name == Label.Name.Substring(0, Slash))?.Id : null,
                FolderType = FolderType.EmailFolder
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            LabelIterator LabelIterator = new LabelIterator(this);
            LabelIterator.Initialize(ProviderQuery);
            return LabelIterator;
        }

        /// <summary>
        /// The labels of the mailbox that file messages (not the mark labels), in one page.
        /// </summary>
        public class LabelIterator : BasePageIterator<FolderItem>
        {
            private readonly EmailProvider Context;

            public LabelIterator(EmailProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<FolderItem> GetPageData()
            {
                try
                {
                    var Labels = Context.GmailServiceObj.Users.Labels.List(UserEmailID).Execute().Labels ?? new List<Label>();
                    return Labels.Where(Label => !MarkLabels.Contains(Label.Id)).Select(Label => Context.ToFolderItem(Label, Labels)).ToList();
                }
                catch (Exception Ex)
                {
                    throw Fail("Error getting email folder page data", Ex);
                }
            }
        }

        /// <summary>
        /// Finds the label by id, else by name (ignoring case, so "Inbox" finds INBOX), and makes
        /// a user label of that name when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            try
            {
                Label Wanted = (Label)Item.Item;
                var Labels = GmailServiceObj.Users.Labels.List(UserEmailID).Execute().Labels;
                Label Label = Labels.FirstOrDefault(l => Wanted.Id != null && l.Id == Wanted.Id)
                    ?? Labels.FirstOrDefault(l => string.Equals(l.Name, Wanted.Name, StringComparison.OrdinalIgnoreCase))
                    ?? GmailServiceObj.Users.Labels.Create(new Label { Name = Wanted.Name }, UserEmailID).Execute();
                return new FolderItem(UserEmailID, Label)
                {
                    ItemID = Label.Id,
                    ItemName = Item.ItemName ?? Label.Name,
                    Path = Label.Name,
                    ParentItemID = Item.ParentItemID,
                    FolderType = Item.FolderType,
                    IsRootFolder = Item.IsRootFolder,
                    ItemDateTime = Item.ItemDateTime
                };
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing email folder", Ex);
            }
        }
    }
}
