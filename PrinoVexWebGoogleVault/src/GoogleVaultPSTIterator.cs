/*
 * Pages through the Inbox messages of one or more PST files and turns each message into an
 * EmailItem that wraps an EWS EmailMessage built from the message's EML form. Each file's open
 * handle, message enumerator and progress flags live in a PSTManager held in ExportPayloads.
 * IteratePst works on whichever manager is active; when that manager's enumerator ends, it marks
 * the file processed and asks GetSetNextActivePST for the next one. The caller must fill
 * ExportPayloads and PageSize and activate a first file before paging, and can use HasNextPage to
 * decide whether to call again.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using PrinoVex.Web.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using EM = Aspose.Email.Storage.Pst;
using GM = Google.GoogleApiException;
using Google.Apis.Vault.v1.Data;
using Google.Apis.Admin.Directory.directory_v1.Data;
using EWS = Microsoft.Exchange.WebServices.Data;


namespace PrinoVex.Web.GoogleVault
{
    public class PSTManager
    {
        public PSTManager()
        {
            ID = Guid.NewGuid().ToString();
        }
        public string ID { get; set; }
        public string FileName { get; set; }
        public bool IsActive { get; set; }
        public bool IsProccessed { get; set; }
        /// <summary>
        /// Keeps its position between IteratePst calls, so a file is read in pieces across pages.
        /// </summary>
        public IEnumerator Enumerator { get; set; }
        public PersonalStorage FileHandle { get; set; }
    }

    public class GoogleVaultPSTIterator
    {
        public Dictionary<string, PSTManager> ExportPayloads { get; set; }
        string UserEmailID { get; set; }
        /// <summary>
        /// The exact item count at which IteratePst stops; one page can draw messages from more
        /// than one file.
        /// </summary>
        public int PageSize { get; set; }

        public GoogleVaultPSTIterator(string UserEmailID)
        {
            this.UserEmailID = UserEmailID;
        }

        public EWS.EmailMessage ExtractEmailMessage(MapiMessage message)
        {
            if (message == null) return null;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The whole message is serialised as EML and those bytes become the MIME content
                // below; subject, categories, flags and the two times are also set as separate
                // properties.
                message.Save(memoryStream, new Aspose.Email.EmlSaveOptions(Aspose.Email.MailMessageSaveType.EmlFormat));
                EWS.EmailMessage emailMessage = new EWS.EmailMessage(new EWS.ExchangeService());
                emailMessage.Subject = message.Subject;
                if (message.Categories != null)
                {
                    emailMessage.Categories = new EWS.StringList(message.Categories.AsEnumerable());
                }
                // The message flags property carries the stored read and unsent state.
                emailMessage.SetExtendedProperty(new EWS.ExtendedPropertyDefinition(3591, EWS.MapiPropertyType.Integer), (int)message.Flags);
                emailMessage.SetExtendedProperty(new EWS.ExtendedPropertyDefinition(3590,EWS.MapiPropertyType.SystemTime), message.DeliveryTime.ToUniversalTime());
                emailMessage.SetExtendedProperty(new EWS.ExtendedPropertyDefinition(57, EWS.MapiPropertyType.SystemTime), message.ClientSubmitTime.ToUniversalTime());

                emailMessage.MimeContent = new EWS.MimeContent("UTF-8", memoryStream.ToArray());
                return emailMessage;
            }
        }

        PSTManager InitializePSTManager(PSTManager ActivePST)
        {
            // initailize the pst file handle
            if (File.Exists(ActivePST.FileName) && ActivePST.FileHandle == null)
            {
                ActivePST.FileHandle = PersonalStorage.FromFile(ActivePST.FileName);
            }
            if (ActivePST.Enumerator == null)
            {
                var inbox = ActivePST.FileHandle.RootFolder.GetSubFolder("Inbox", true);
                // Only the Inbox folder is enumerated; other folders in the file are not read.
                ActivePST.Enumerator = inbox.EnumerateMessages().GetEnumerator();
            }
            return ActivePST;
        }

        PSTManager GetActivePST()
        {
            // If several managers are flagged active, the first in dictionary order is used.
            return ExportPayloads.Values.FirstOrDefault(e => e.IsActive);
        }
        public PSTManager GetSetNextActivePST()
        {
            var NextPST = ExportPayloads.Values.FirstOrDefault(e => !e.IsProccessed && !e.IsActive);
            if (NextPST != null)
            {
                NextPST.IsActive = true;
            }
            return NextPST;
        }
        public bool HasNextPage()
        {
            // True while any file is unfinished, including the active one.
            return ExportPayloads.Values.Any(e => !e.IsProccessed);
        }

        public List<EmailItem> IteratePst()
        {
            List<EmailItem> emailItems = new List<EmailItem>();
            PSTManager PST = GetActivePST();
            if (PST != null)
            {
                PST = InitializePSTManager(PST);
                // The store's record key prefixes every item ID, so equal Message-IDs from
                // different files stay distinct.
                string ParentId = PST.FileHandle.Store.Properties[MapiPropertyTag.PR_RECORD_KEY].ToString();

                // iterate until we reach the page size
                do
                {
                    if (PST.IsProccessed)
                    {
                        PST = GetSetNextActivePST();
                        if (PST == null)
                            return emailItems;
                        PST = InitializePSTManager(PST);
                        ParentId  = PST.FileHandle.Store.Properties[MapiPropertyTag.PR_RECORD_KEY].ToString();
                    }
                    // Current is read before MoveNext, so the message the enumerator reached at
                    // the end of one call is the first one handled by the next call.
                    if (PST.Enumerator.Current is MessageInfo mail)
                    {
                        MapiMessage Message = PST.FileHandle.ExtractMessage(mail.EntryIdString);
                        // Angle brackets are trimmed, so a Message-ID of <a@b> yields the item ID
                        // key/a@b; messages without a Message-ID are skipped.
                        string MessageId = Message?.InternetMessageId?.Trim(new char[] { '<', '>' });
                        // Duplicates are dropped only within the current page; the same message on
                        // a later page is returned again.
                        if (MessageId != null && emailItems.FirstOrDefault(i => i.ItemID == ParentId + "/" + MessageId) == null)
                        {
                            var ewsEmailMessage = ExtractEmailMessage(Message);
                            var emailItem = new EmailItem(UserEmailID, ewsEmailMessage);
                            emailItem.ItemID = ParentId + "/" + MessageId;
                            emailItem.ParentItemID = "INBOX";
                            emailItem.ItemName = mail.Subject;
                            emailItem.ItemDateTime = Message.ClientSubmitTime;
                            emailItem.SizeEstimate = mail.Properties[MapiPropertyTag.PR_MESSAGE_SIZE].GetLong();
                            emailItems.Add(emailItem);
                        }
                    }
                    //mark as proccessed
                    if (!PST.Enumerator.MoveNext())
                    {
                        PST.IsActive = false;
                        PST.IsProccessed = true;
                    }
                }
                while (emailItems.Count != this.PageSize);
            }
            return emailItems;
        }
    }
}
