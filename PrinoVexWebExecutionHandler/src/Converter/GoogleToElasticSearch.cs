/*
 * Converts a Gmail API message held in an EmailItem into an indexer MailItem for the destination
 * mailbox. Mail properties are filled from the decoded raw MIME payload, and size, thread, read
 * state and labels come from the Gmail fields. The parent is resolved to a destination folder
 * whose ID and normalized path feed the mail identifiers and the returned EmailItem.
 */
using System;
using System.Linq;

using Google.Apis.Gmail.v1.Data;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class GoogleToElasticSearch : ProviderToElasticSearch
    {
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]		public override Web.Common.EmailItem Convert(Web.Common.EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            Message GoogleMessage = (Message)SourceEmailItem.Item;
            Forensic.IndexerItems.MailItem MailItem = new Forensic.IndexerItems.MailItem();
            DataProvider.Model.Resource.Folder Folder = null;
            MailItem.ID = SourceEmailItem.ItemID; 
            MailItem.m_objMail_ID = new TORTEZA.SysMessagingItems.MailID
            {
                m_strMailID = SourceEmailItem.ItemID
            };
            // Gmail sends Raw as URL-safe base64, so mapping '-' to '+' and '_' to '/' restores
            // the standard alphabet that FromBase64String accepts.
            byte[] MimeContentInByte = System.Convert.FromBase64String(GoogleMessage.Raw.Replace('-', '+').Replace('_', '/')); // REF : https://stackoverflow.com/questions/51803148/how-to-read-gmail-api-message-body
            SetPropertiesFromMimeContent(MailItem, MimeContentInByte);
            // A missing size estimate is stored as 0.
            MailItem.Size = GoogleMessage.SizeEstimate ?? 0;
            MailItem.ConversationIndex = GoogleMessage.ThreadId;
            // A message with no labels is treated as read and not trashed.
            MailItem.UnRead = GoogleMessage.LabelIds?.Contains("UNREAD") == true;
            // The TRASH label takes precedence over the source parent ID when choosing the parent
            // folder.
            if (GoogleMessage.LabelIds?.Contains("TRASH") == true)
            {
                MailItem.Parent = "TRASH";
            }
            else
            {
                MailItem.Parent = SourceEmailItem.ParentItemID;
            }
            // Labels such as INBOX and UNREAD become "INBOX,UNREAD", and no labels give an empty
            // string.
            MailItem.Categories = string.Join(",", GoogleMessage.LabelIds ?? Enumerable.Empty<string>());
            if (Folder == null)
            {
                Folder = GetFolder(MailItem.Parent, ConverterParam);
            }
            // When no folder is found, FolderID and both path fields keep their defaults.
            if(Folder != null) {
                MailItem.FolderID = Folder.DestinationID;
                MailItem.FolderPath = NormalizeFolderPath(Folder.SourcePath, ConverterParam.DestinationEmailID);
                MailItem.m_strFolderPath = MailItem.FolderPath;
            }
            // The mailbox ID pairs the destination address with FolderID, which is unset if no
            // folder was found.
            MailItem.m_objMail_ID.m_objFolderID = new TORTEZA.SysMessagingItems.FolderID
            {
                m_objMailboxId = new TORTEZA.SysMessagingItems.MailboxID(ConverterParam.DestinationEmailID, MailItem.FolderID)
            };
            // The returned item keeps the source ID, name and size, but its parent is the
            // destination folder ID.
            return new Web.Common.EmailItem(ConverterParam.DestinationEmailID, MailItem)
            {
                ItemID = SourceEmailItem.ItemID,
                ItemName = SourceEmailItem.ItemName,
                ParentItemID = MailItem.FolderID,
                SizeEstimate = SourceEmailItem.SizeEstimate
            };
        }
    }
}
