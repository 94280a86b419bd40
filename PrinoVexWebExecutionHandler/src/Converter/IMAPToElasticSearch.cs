/*
 * Converts IMAP folders and messages into items for the Elasticsearch converter base class. Folder
 * conversion only cleans the Archive folder's name and then defers to the base class. Message
 * conversion reads the Chilkat message's MIME bytes into a MailItem, finds its destination folder
 * through the converter parameters, and wraps the result in an EmailItem for the destination
 * mailbox.
 */
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Web.Common;
using System;
using System.Text;
using FolderItem = PrinoVex.Web.Common.FolderItem;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
   public class IMAPToElasticSearch : ProviderToElasticSearch
    {
        #region public methods
        public override FolderItem Convert(FolderItem FolderItem, ConverterParam ConverterParam)
        {
            // Only a folder whose ItemID is exactly "Archive" loses its leading underscores before
            // the base conversion, e.g. "__Archive" becomes "Archive".
            if (FolderItem.ItemID == "Archive")
            {
                FolderItem.ItemName = FolderItem.ItemName.TrimStart('_');
            }
            return base.Convert(FolderItem, ConverterParam);
        }
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            Chilkat.Email imapMail = (Chilkat.Email)SourceEmailItem.Item;
            MailItem rtnItem = new MailItem();
            rtnItem.ID = SourceEmailItem.ItemID;
            rtnItem.UnRead = !SourceEmailItem.IsRead;
            rtnItem.m_objMail_ID = new TORTEZA.SysMessagingItems.MailID { m_strMailID = SourceEmailItem.ItemID };
            SetPropertiesFromMimeContent(rtnItem, imapMail.GetMimeBinary());
            PrinoVex.Web.DataProvider.Model.Resource.Folder folder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);
            // If no folder is found, FolderID and FolderPath keep their defaults, and the mailbox
            // ID and ParentItemID below use that unset FolderID.
            if (folder != null)
            {
                rtnItem.FolderID = folder.DestinationID;
                rtnItem.FolderPath = NormalizeFolderPath(folder.SourcePath, ConverterParam.DestinationEmailID);
                rtnItem.m_strFolderPath = rtnItem.FolderPath;
            }

            rtnItem.m_objMail_ID.m_objFolderID = new TORTEZA.SysMessagingItems.FolderID { m_objMailboxId = new TORTEZA.SysMessagingItems.MailboxID(ConverterParam.DestinationEmailID, rtnItem.FolderID) };
            EmailItem rtn = new EmailItem(ConverterParam.DestinationEmailID, rtnItem)
            {
                ItemID = SourceEmailItem.ItemID,
                ItemName = SourceEmailItem.ItemName,
                ParentItemID = rtnItem.FolderID,
                SizeEstimate = SourceEmailItem.SizeEstimate
            };
            return rtn;
        }
        #endregion
    }
}
