/*
 * Maps folders and mails read from a search index into Gmail objects: index folders become labels
 * and index mails become Gmail messages. A folder's label is its direct parent's DestinationName
 * joined with its own name, looked up in ConverterParam.Folders, and top-level folders named like
 * Gmail system folders become system labels. A mail is tagged with its parent folder's
 * DestinationID as a label ID, so a mail whose folder has no recorded mapping gets no folder
 * label.
 */
using Google.Apis.Gmail.v1.Data;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ES = PrinoVex.Forensic.IndexerItems;
using EAFolder = Microsoft.Exchange.WebServices.Data.Folder;
using EAItem = Microsoft.Exchange.WebServices.Data.Item;

using static PrinoVex.Web.Common.Constants;
using PrinoVex.Web.Common;
using File = Google.Apis.Drive.v3.Data.File;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    class ElasticSerachToGoogle : ProviderToElasticSearch
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Common.FolderItem Convert(Common.FolderItem FolderItem, ConverterParam ConverterParam)
        {
            return ConvertEmailFolders(FolderItem, ConverterParam);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Common.FolderItem ConvertEmailFolders(Common.FolderItem FolderItem, ConverterParam ConverterParam)
        {
            Common.FolderItem DestinationFolderItem = null;
            DataProvider.Model.Resource.Folder parentFolder = null;
            StringBuilder path = new StringBuilder(1024);
            string lablType = null;
            string SourceFolderName = null;
            try
            {
                // The wrapped item must be an index FolderItem; any other type throws and is
                // wrapped as a ConvertException.
                ES.FolderItem SourceFolderItem = (ES.FolderItem)FolderItem.Item;
                SourceFolderName = SourceFolderItem.Name;
                if (SourceFolderName.Contains("/"))
                {
                    SourceFolderName = SourceFolderName.Replace("/", "_");
                }
                parentFolder = ConverterParam.Folders
                .FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentFolderID);

                // Only the direct parent's DestinationName is prefixed; no further ancestors are
                // walked here.
                if (parentFolder != null)
                {
                    path.Append(parentFolder.DestinationName + "/" + SourceFolderName);
                }
                if (path.Length == 0)
                {
                    path.Append(SourceFolderName); // DEFAULT
                }
                // The check uses the original Name, not the slash-replaced one. A matching
                // top-level folder becomes a "system" label whose Id is set to its name.
                if (parentFolder == null && GSUITE_SYSTEM_FOLDERS.Contains(SourceFolderItem.Name.ToLower()))
                {
                    lablType = "system";
                }
                else
                {
                    lablType = "user";
                }

                Label Folder = new Label()
                {
                    Name = path.ToString().Trim(new char[] { '/' }),
                    Type = lablType,
                    Id = lablType == "system" ? path.ToString().Trim(new char[] { '/' }) : null
                };
                DestinationFolderItem = new Common.FolderItem(ConverterParam.DestinationEmailID, Folder)
                {
                    Path = Folder.Name,
                    ItemName = SourceFolderName,
                    ParentItemID = parentFolder?.DestinationID
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email folder item", new Common.Error(Common.ErrorCode.EMAIL_FOLDER_CONVERT_FAILED, ex));
            }
            return DestinationFolderItem;
        }



        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Common.EmailItem Convert(Common.EmailItem SourceEmailItem, ConverterParam ConvertParam)
        {
            Common.EmailItem DestinationEmailItem = null;
            Message message = null;
            string ParentFolderItemID = null;
            char[] padding = { '=' };
            try
            {
                ES.MailItem SourceEmailItems = (ES.MailItem)SourceEmailItem.Item;
                message = new Message() { LabelIds = new List<string>() };

                // The parent folder's DestinationID is added as a label ID, so the message is
                // filed under that label.
                ParentFolderItemID = ConvertParam.Folders
                    .FirstOrDefault(f => f.SourceID == SourceEmailItem.ParentItemID)?.DestinationID;
                if (!String.IsNullOrEmpty(ParentFolderItemID))
                {
                    message.LabelIds.Add(ParentFolderItemID);
                }
                if (!SourceEmailItem.IsRead)
                {
                    message.LabelIds.Add("UNREAD"); // Mark email in folder as unread
                }
                // Only an importance of exactly 1 adds IMPORTANT; other values add no label.
                if (SourceEmailItems.Importance == 1)
                {
                    message.LabelIds.Add("IMPORTANT");
                }
                // Example: a raw text of "hi" gives the bytes 68 69, which encode to "aGk=" and
                // become "aGk" once padding is removed.
                Byte[] data = Encoding.UTF8.GetBytes(SourceEmailItem.Raw);
                // Whatever its size, the raw text is encoded as base64url without padding, as the
                // Gmail raw field uses.
                message.Raw = System.Convert.ToBase64String(data).TrimEnd(padding).Replace('+', '-').Replace('/', '_');
                // ItemID takes the source mail's ParentItemID, its folder's source ID, not the
                // mail's own ID.
                DestinationEmailItem = new Common.EmailItem(ConvertParam.DestinationEmailID, message)
                {
                    ItemName = SourceEmailItem.ItemName,
                    ItemID = SourceEmailItem.ParentItemID,
                    SizeEstimate = SourceEmailItem.SizeEstimate
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new Common.Error(Common.ErrorCode.EMAIL_FOLDER_CONVERT_FAILED, ex));
            }
            return DestinationEmailItem;
        }
    }
}
