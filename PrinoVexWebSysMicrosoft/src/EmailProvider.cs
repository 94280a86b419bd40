using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EmailMessage = Microsoft.Exchange.WebServices.Data.EmailMessage;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// A user's mail through Graph. The messages it hands on, and takes, are MIME in an EWS
    /// EmailMessage (MimeContent, read flag, dates and categories), as the converters of the
    /// Microsoft source and destination read and build them; folders carry Graph MailFolders.
    /// </summary>
    public class EmailProvider : MicrosoftBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// The message with its MIME content.
        /// </summary>
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                throw new ProviderException("Error reading email", new Error(ErrorCode.ExceptionOccured, new InvalidArguementException("The ItemID for the invocation is either Null or Empty")));
            return Invoke(Client =>
            {
                Message Message = Client.GetMessage(UserEmailID, ProviderSelect.ItemID);
                byte[] Mime = Client.GetMessageContent(UserEmailID, ProviderSelect.ItemID);
                EmailItem Item = ToEmailItem(Message, ToEmailMessage(Message, Mime));
                Item.SizeEstimate = Mime.Length;
                return Item;
            }, "Error reading email");
        }

        /// <summary>
        /// The messages of the folder ParentID, without content (IsPartialData); From and To bound
        /// the date Filter names (DateTimeReceived, DateTimeSent, else DateTimeCreated).
        /// </summary>
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            string DateProperty;
            switch (ProviderQuery.Filter?.Value)
            {
                case "DateTimeReceived":
                    DateProperty = "receivedDateTime";
                    break;
                case "DateTimeSent":
                    DateProperty = "sentDateTime";
                    break;
                default:
                    DateProperty = "createdDateTime";
                    break;
            }
            DateTimeOffset? From = ProviderQuery.From.HasValue ? new DateTimeOffset(ProviderQuery.From.Value.ToUniversalTime()) : (DateTimeOffset?)null;
            DateTimeOffset? To = ProviderQuery.To.HasValue ? new DateTimeOffset(ProviderQuery.To.Value.ToUniversalTime()) : (DateTimeOffset?)null;
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<Message> Page = Invoke(Client => Client.ListMessages(UserEmailID, FromRoot(ProviderQuery.ParentID), Top, SkipToken, DateProperty, From, To), "Error getting email Items page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(Message =>
                {
                    EmailItem Item = ToEmailItem(Message, Message);
                    Item.IsPartialData = true;
                    return Item;
                }).ToList();
            });
        }

        /// <summary>
        /// Imports the MIME message into the folder ParentItemID ("ROOT": the mailbox root), read
        /// as the item says and dated as the source message was.
        /// </summary>
        public override EmailItem Write(EmailItem Item)
        {
            EmailMessage Source = Item.Item as EmailMessage;
            byte[] Mime = Source?.MimeContent?.Content ?? (Item.Raw != null ? Encoding.UTF8.GetBytes(Item.Raw) : null);
            if (Mime == null)
                throw new ProviderException("Error writing email", new Error(ErrorCode.ExceptionOccured, new InvalidArguementException("The item holds no MIME content")));
            Message Properties = new Message
            {
                IsRead = Item.IsRead,
                IsDraft = Item.IsDraft,
                Categories = Source?.Categories?.Count > 0 ? Source.Categories.ToList() : null,
                ReceivedDateTime = Time(Source, ItemSchema.DateTimeReceived) ?? (Item.ItemDateTime != default ? new DateTimeOffset(Item.ItemDateTime.ToUniversalTime()) : (DateTimeOffset?)null),
                SentDateTime = Time(Source, ItemSchema.DateTimeSent),
            };
            Message Written = Invoke(Client => Client.CreateMessage(UserEmailID, FromRoot(Item.ParentItemID), Mime, Properties), "Error writing email");
            return new EmailItem(UserEmailID, Item.Item)
            {
                ItemID = Written.Id,
                ParentItemID = Item.ParentItemID,
                ItemName = Written.Subject,
                ThreadID = Item.ThreadID,
                IsRead = Item.IsRead,
                SizeEstimate = Item.SizeEstimate,
                ItemDateTime = Item.ItemDateTime,
            };
        }

        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            return Invoke(Client =>
            {
                List<MailFolder> Folders = Client.ListMailFolders(UserEmailID);
                MailFolder Folder = Client.GetMailFolder(UserEmailID, ProviderSelect.ItemID);
                return ToFolderItem(Folder, Folders);
            }, "Error reading email Folder");
        }

        /// <summary>
        /// Every mail folder of the mailbox, or below ParentID, parents first.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            string Below = FromRoot(ProviderQuery.ParentID);
            return Pages(ProviderQuery, () => Invoke(Client =>
            {
                List<MailFolder> Folders = Client.ListMailFolders(UserEmailID);
                return Folders.Where(f => Below.Length == 0 || f.Id.StartsWith(Below + "/", StringComparison.Ordinal)).Select(f => ToFolderItem(f, Folders)).ToList();
            }, "Error getting email folder page data"));
        }

        /// <summary>
        /// Makes the folder ItemName under ParentItemID; a folder of that name already there is
        /// taken as it is, so a rerun writes into the folder it made before.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            string Name = Item.ItemName ?? (Item.Item as MailFolder)?.DisplayName;
            string Parent = FromRoot(Item.ParentItemID);
            MailFolder Folder;
            try
            {
                Folder = Invoke(Client => Client.CreateMailFolder(UserEmailID, Parent, new MailFolder { DisplayName = Name }), "Error writing email folder");
            }
            catch (ProviderException ex) when (IsConflict(ex))
            {
                Folder = Invoke(Client => Client.ListMailFolders(UserEmailID).First(f => f.ParentFolderId == Parent && string.Equals(f.DisplayName, Name, StringComparison.OrdinalIgnoreCase)), "Error writing email folder");
            }
            return new FolderItem(UserEmailID, Folder)
            {
                ItemID = Folder.Id,
                ItemName = Folder.DisplayName,
                ParentItemID = ToRoot(Folder.ParentFolderId),
                FolderType = FolderType.MailFolder,
                Path = Item.Path,
            };
        }

        private EmailItem ToEmailItem(Message Message, object Item)
        {
            return new EmailItem(UserEmailID, Item)
            {
                ItemID = Message.Id,
                ParentItemID = ToRoot(Message.ParentFolderId),
                ItemName = Message.Subject,
                ItemDateTime = ToUtc(Message.CreatedDateTime ?? Message.ReceivedDateTime),
                IsRead = Message.IsRead == true,
                IsDraft = Message.IsDraft == true,
                ThreadID = Message.ConversationId,
                HasAttachments = Message.HasAttachments == true,
            };
        }

        /// <summary>
        /// The MIME and the Graph properties in an EWS message, as the converters read it.
        /// </summary>
        private static EmailMessage ToEmailMessage(Message Message, byte[] Mime)
        {
            EmailMessage EmailMessage = new EmailMessage(new ExchangeService())
            {
                MimeContent = new MimeContent("UTF-8", Mime),
                Subject = Message.Subject,
                IsRead = Message.IsRead == true,
            };
            if (Message.Categories?.Any() == true)
                EmailMessage.Categories = new StringList(Message.Categories);
            // The MAPI times: delivery, client submit, creation and last modification.
            foreach (var Time in new[] { (0x0E06, Message.ReceivedDateTime), (0x0039, Message.SentDateTime), (0x3007, Message.CreatedDateTime), (0x3008, Message.LastModifiedDateTime) })
            {
                if (Time.Item2.HasValue)
                    EmailMessage.SetExtendedProperty(new ExtendedPropertyDefinition(Time.Item1, MapiPropertyType.SystemTime), Time.Item2.Value.UtcDateTime);
            }
            // As loaded from the mailbox, not edited.
            EmailMessage.IsDirty = false;
            return EmailMessage;
        }

        private static DateTimeOffset? Time(EmailMessage Message, PropertyDefinition Property)
        {
            return Message != null && Message.TryGetProperty(Property, out DateTime Value) ? new DateTimeOffset(DateTime.SpecifyKind(Value, DateTimeKind.Utc)) : (DateTimeOffset?)null;
        }

        /// <summary>
        /// The folder's path of display names from the mailbox root, as "\Inbox\Projects".
        /// </summary>
        private FolderItem ToFolderItem(MailFolder Folder, List<MailFolder> Folders)
        {
            string Path = "";
            for (MailFolder Current = Folder; Current != null; Current = Folders.FirstOrDefault(f => f.Id == Current.ParentFolderId))
                Path = "\\" + Current.DisplayName + Path;
            return new FolderItem(UserEmailID, Folder)
            {
                ItemID = Folder.Id,
                ItemName = Folder.DisplayName,
                ParentItemID = ToRoot(Folder.ParentFolderId),
                FolderType = FolderType.MailFolder,
                Path = Path,
            };
        }
    }
}
