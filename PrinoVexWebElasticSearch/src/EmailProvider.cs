/*
 * Reads, writes and pages custodian emails for an Elasticsearch-backed provider. Initialize
 * creates the email index and alias. Write stamps case, custodian and evidence IDs onto a
 * MailItem, derives analysis flags, optional hashes and recipient and domain report fields,
 * inserts it into the email repository, then syncs the item. Close refreshes and finalizes that
 * index. Read by ID fetches one mail through MailXaminerProxy and rebuilds a MIME message from its
 * fields with Chilkat. The nested EmailIterator and FolderIterator page through a custodian's
 * mails in one folder and through the custodian's folders, requesting page 1 first and a higher
 * page on each later call.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.Indexer;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TORTEZA.MessagingHelper;
using Error = PrinoVex.Web.Common.Error;
using ErrorCode = PrinoVex.Web.Common.ErrorCode;

namespace PrinoVex.Web.ElasticSearch
{
    public class EmailProvider : ElasticBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// Base initialization runs first, then the MailItem index and alias are created on the
        /// email repository, and this provider is returned.
        /// </summary>
        public override IProvider<EmailItem> Initialize()
        {
            base.Initialize();
            CreateIndexAndAlias<MailItem>(IndexerRepository.EmailRepo);
            return this;
        }

        /// <summary>
        /// Fetches one mail by ItemID and returns a full, non-partial EmailItem whose Raw holds
        /// generated MIME text. Any exception inside the try, including the not-found one, is
        /// rethrown as a ProviderException with ErrorCode.ObjectBusy.
        /// </summary>
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            MailItem MailItem = null;
            string IncludeFields = null;
            Stack<DocumentItem> NestedAttachments = null;
            StringBuilder emailMime = new StringBuilder();

            try
            {
                if (ProviderSelect.SelectFields != null)
                {
                    // Selected fields become one comma-separated string, e.g. ["Subject","To"]
                    // gives "Subject,To"; null SelectFields leaves IncludeFields null.
                    IncludeFields = string.Join(",", ProviderSelect.SelectFields);
                }

                MailItem = MailXaminerProxy.GetCustodianEmailByID(CaseApiProxy, ProviderSelect.ItemID, IncludeFields);

                if (MailItem == null)
                {
                    throw new ProviderException($"Email not found ", new Error(ErrorCode.MailItemMissing, new Exception()));
                }
                else
                {
                    GetMimeFromMailItem(MailItem, IncludeFields, ref emailMime);
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException($"Error reading email", new Error(ErrorCode.ObjectBusy, ex));
            }

            return new EmailItem(UserEmailID, MailItem)
            {
                IsRead = !MailItem.UnRead,
                IsPartialData = false,
                ItemDateTime = MailItem.ReceivedDateTime,
                ParentItemID = MailItem.FolderID,
                ItemID = MailItem.ID,
                SizeEstimate = MailItem.Size,
                Path = MailItem.FolderPath,
                Raw = emailMime.ToString(),
                Attachments = NestedAttachments != null ? NestedAttachments.ToList() : null
            };
        }

        /// <summary>
        /// Builds a Chilkat message from subject, recipients, sender, received date, body and
        /// attachments, then appends its MIME text to emailMime.
        /// </summary>
        private void GetMimeFromMailItem(MailItem Mail, string SelectedFields, ref StringBuilder emailMime)
        {
            var mimeMessage = new Chilkat.Email();

            mimeMessage.Subject = Mail.Subject;

            mimeMessage.AddMultipleBcc(Mail.BCC);
            mimeMessage.AddMultipleCC(Mail.CC);
            mimeMessage.AddMultipleTo(Mail.To);

            mimeMessage.FromAddress = Mail.SenderEmailAddress;

            mimeMessage.EmailDate = Mail.ReceivedDateTime;

            // Only plain-text and HTML bodies are set; any other BodyFormat leaves the message
            // without a body.
            switch (Mail.BodyFormat)
            {
                case Forensic.DataProvider.Model.BodyFormat.PlainText:
                    mimeMessage.SetTextBody(Mail.Body, "");
                    break;

                case Forensic.DataProvider.Model.BodyFormat.HTML:
                    mimeMessage.SetHtmlBody(Mail.HTMLBody);
                    break;
            }

            if (Mail.NAttachments?.Count > 0)
            {
                foreach (var attachment in Mail.NAttachments)
                {
                    // Attachment data arrives as base64 text; malformed input makes
                    // FromBase64String throw, which Read turns into a ProviderException.
                    var DecodedData = Convert.FromBase64String(attachment.Data);

                    mimeMessage.AddDataAttachment(attachment.FileName, DecodedData);
                }
            }

            emailMime.Append(mimeMessage.GetMime());
        }

        /// <summary>
        /// No mails are fetched here; the returned iterator queries only when GetPageData is
        /// called.
        /// </summary>
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            EmailIterator It = new EmailIterator(this);
            It.Initialize(ProviderQuery);
            return It;
        }

        /// <summary>
        /// Like the mail query, folders are fetched only when the iterator's GetPageData is called.
        /// </summary>
        public override IPageIterator<Web.Common.FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            FolderIterator It = new FolderIterator(this);
            It.Initialize(ProviderQuery);
            return It;
        }

        /// <summary>
        /// Prepares and indexes one email. Flags, entities and the cleared MimeContent are set
        /// before the ID is rewritten and hashes are taken, and hashes are taken before the report
        /// fields are filled.
        /// </summary>
        public override EmailItem Write(EmailItem Item)
        {
            var mailItem = (MailItem)Item.Item;

            // Ownership IDs come from the provider's current case, custodian and evidence.
            mailItem.CaseID = CaseID;
            mailItem.CustodianID = Custodian.ID;
            mailItem.EvidenceID = Evidence.ID;

            // A null NAttachments list is replaced with an empty one; nested attachments in
            // Attachments are ingested either way.
            if (mailItem.NAttachments == null)
            {
                mailItem.NAttachments = new List<AttachmentItem>();
            }

            if (mailItem.Attachments?.Count > 0)
            {
                IngestNestedAttachment(mailItem.Attachments, IndexerRepository.EmailRepo);
            }

            if (mailItem.NAttachments?.Count > 0)
            {
                // A flag is set when any attachment's extension matches its list
                // case-insensitively, e.g. "PHOTO.JPG" matches ".jpg"; a .gif sets Image but not
                // OCR. With no attachments both flags keep their earlier values.
                mailItem.AnalysisEligibility.Image = mailItem.NAttachments.Any(x => ElasticConstant.SupportedExtensionsforIA.Contains(x.Extension, StringComparer.OrdinalIgnoreCase));
                mailItem.AnalysisEligibility.OCR = mailItem.NAttachments.Any(x => ElasticConstant.SupportedExtensionsForOCR.Contains(x.Extension, StringComparer.OrdinalIgnoreCase));
            }

            if (Evidence.LoadSettings.GeneralSetting.LinkAnalysisAndReporting == true)
            {
                // Entity extraction runs only when link analysis is enabled in the evidence load
                // settings.
                mailItem.Entities = LinkAnalysisFacade.ExtractEntities(mailItem);
            }

            // MIME content is cleared, so neither the stored document nor the hashes below include
            // it.
            mailItem.MimeContent = null;

            // The evidence ID is prefixed before sanitizing, e.g. evidence 12 and mail ID "abc"
            // give the input "12abc".
            mailItem.ID = SenitizeIdForIngestion($"{Evidence.ID}{mailItem.ID}");

            // The item takes the sanitized ID and the subject as its name before it is synced.
            Item.ItemID = mailItem.ID;
            Item.ItemName = mailItem.Subject;

            var Mmngr = new TORTEZA.MessagingHelper.MailManipulator();

            // Each hash is computed only when enabled, over the mail properties named in
            // MailHashProperties.
            if (LoadSettings.HashSetting.MD5)
            {
                mailItem.MD5 = Mmngr.GetMD5ValueOfGivenObject(mailItem, LoadSettings.HashSetting.MailHashProperties);
            }

            if (LoadSettings.HashSetting.SHA1)
            {
                mailItem.SHA1 = Mmngr.GetSHA1ValueOfGivenObject(mailItem, LoadSettings.HashSetting.MailHashProperties);
            }

            if (LoadSettings.HashSetting.SHA256)
            {
                mailItem.SHA256 = Mmngr.GetSHA256ValueOfGivenObject(mailItem, LoadSettings.HashSetting.MailHashProperties);
            }

            string[] emailDivSplitterChar = new string[] {";", ",", "<E-mail;" };
            char[] trimCharacters = new char[] { ' ', '\'' };
            var toList = mailItem.To?.Split(emailDivSplitterChar, StringSplitOptions.RemoveEmptyEntries)?.Select(item => item.Trim(trimCharacters)).ToList();
            var ccList = mailItem.CC?.Split(emailDivSplitterChar, StringSplitOptions.RemoveEmptyEntries)?.Select(item => item.Trim(trimCharacters)).ToList();
            var bccList = mailItem.BCC?.Split(emailDivSplitterChar, StringSplitOptions.RemoveEmptyEntries)?.Select(item => item.Trim(trimCharacters)).ToList();

            // To, CC and BCC entries are combined in that order; a null list adds nothing.
            mailItem.RecipientsFieldForReport = new List<string>();
            if (toList != null)
            {
                mailItem.RecipientsFieldForReport.AddRange(toList);
            }

            if (ccList != null)
            {
                mailItem.RecipientsFieldForReport.AddRange(ccList);
            }

            if (bccList != null)
            {
                mailItem.RecipientsFieldForReport.AddRange(bccList);
            }

            var indexOfDomainStartFrom = (!string.IsNullOrEmpty(mailItem.SenderEmailAddress)) ? mailItem.SenderEmailAddress.IndexOf("@") : -1;

            mailItem.DomainSenderFieldForReport = (indexOfDomainStartFrom >= 0) ? mailItem.SenderEmailAddress.Substring(indexOfDomainStartFrom + 1) : string.Empty;
            // The combined domain list starts with the sender domain, even when it is empty,
            // followed by recipient domains.
            mailItem.DomainFieldForReport = new List<string>() { mailItem.DomainSenderFieldForReport };

            if (mailItem.RecipientsFieldForReport != null)
            {
                mailItem.DomainRecipientsFieldForReport = new List<string>();

                foreach (var emailID in mailItem.RecipientsFieldForReport)
                {
                    // Empty entries are skipped, but an entry without "@" still adds an empty
                    // domain.
                    if (!string.IsNullOrEmpty(emailID))
                    {
                        indexOfDomainStartFrom = emailID.IndexOf("@");

                        mailItem.DomainRecipientsFieldForReport.Add((indexOfDomainStartFrom >= 0) ? emailID.Substring(indexOfDomainStartFrom + 1) : string.Empty);
                    }
                }

                mailItem.DomainFieldForReport.AddRange(mailItem.DomainRecipientsFieldForReport);
            }

            // Only a successful insert syncs the item; a false result throws a ProviderException
            // with GenericFailure.
            if (IndexerRepository.EmailRepo.Insert(mailItem))
            {
                this.SyncProcessedItemData(Item);
            }
            else
            {
                throw new ProviderException($" Error in inserting Email in Elastic Search ", new Error(ErrorCode.GenericFailure));
            }

            return Item;
        }

        public override bool Close()
        {
            // The email index is refreshed and finalized before base.Close runs; true is returned
            // whenever neither call throws.
            this.RefreshAndFinalizeIndexes<MailItem>(IndexerRepository.EmailRepo);

            base.Close();

            return true;
        }

        /// <summary>
        /// Maps an indexer folder to a local web FolderItem with its ID, path and parent folder ID;
        /// FolderIterator calls this for each folder on a page.
        /// </summary>
        private Web.Common.FolderItem CreateFolderItem(string UserEmailID, Forensic.IndexerItems.FolderItem indexFolderItem)
        {
            return new Web.Common.FolderItem(UserEmailID, indexFolderItem)
            {
                FolderType = Web.Common.FolderType.Local,
                IsPartialData = false,
                ItemID = indexFolderItem.ID,
                Path = indexFolderItem.FolderPath,
                ParentItemID = indexFolderItem.ParentFolderID
            };
        }

        /// <summary>
        /// Pages through the custodian's mails in one folder. Initialize must run before
        /// GetPageData, and HasNextPage reflects the page fetched last.
        /// </summary>
        public class EmailIterator : BasePageIterator<EmailItem>
        {
            private EmailProvider Context;
            private RuleGroup ruleGroup;
            private PagingParams PagingParams;
            private string IncludeFields;
            /// <summary>
            /// Null until the first fetch, which is how GetPageData tells its first call, for page
            /// 1, from later ones.
            /// </summary>
            private IPagedList<MailItem> MailsList;

            public EmailIterator(EmailProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = Context.UserEmailID;
            }

            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                PagingParams = new PagingParams() { PageNumber = 1, PageSize = ProviderQuery.PageSize };

                // Both rules must match: custodianID equals the provider's custodian and FolderID
                // equals ProviderQuery.ParentID, compared as exact terms.
                ruleGroup = new RuleGroup()
                {
                    Condition = Condition.And,
                    Rules = new List<Rule>()
                    {
                        new Rule() {
                            Field = "custodianID",
                            Value = Context.Custodian.ID.ToString(),
                            SearchType = SearchType.Terms,
                            Type = FieldDataType.NoAnalysis,
                            Operator = Operator.Equal
                        },
                        new Rule() {
                            Field = "FolderID",
                            Value = ProviderQuery.ParentID,
                            SearchType = SearchType.Terms,
                            Type = FieldDataType.NoAnalysis,
                            Operator = Operator.Equal
                        }
                    }
                };
                if (ProviderQuery.SelectFields != null)
                {
                    IncludeFields = string.Join(",", ProviderQuery.SelectFields);
                }

                return true;
            }

            public override List<EmailItem> GetPageData()
            {
                var itemList = new List<EmailItem>();

                if (MailsList != null)
                {
                    // After the first fetch each call advances the page, so successive calls
                    // request pages 1, 2, 3 and so on.
                    PagingParams.PageNumber++;
                }

                MailsList = MailXaminerProxy.GetCustodianEmails(Context.CaseApiProxy, ruleGroup, PagingParams, IncludeFields);

                if (MailsList != null)
                {
                    if (MailsList.Items?.Count > 0)
                    {
                        foreach (MailItem item in MailsList.Items)
                        {
                            // Page entries are marked partial and carry no Raw MIME or
                            // attachments, unlike the single-item Read.
                            itemList.Add(new EmailItem(UserEmailID, item)
                            {
                                IsRead = !item.UnRead,
                                IsPartialData = true,
                                ItemDateTime = item.ReceivedDateTime,
                                ParentItemID = item.FolderID,
                                ItemID = item.ID,
                                SizeEstimate = item.Size,
                                Path = item.FolderPath
                            });
                        }
                    }
                }

                return itemList;
            }

            public override bool HasNextPage()
            {
                // Returns false before any page is fetched, so GetPageData must be called once
                // before this result means anything.
                return (MailsList == null) ? false : MailsList.Pages.HasNextPage;
            }
        }

        /// <summary>
        /// Pages through all folders of the custodian with the same page-advancing scheme as
        /// EmailIterator.
        /// </summary>
        public class FolderIterator : BasePageIterator<PrinoVex.Web.Common.FolderItem>
        {
            private EmailProvider Context;
            private RuleGroup RuleGroup;
            private PagingParams PagingParams;
            private IPagedList<Forensic.IndexerItems.FolderItem> FoldersList;

            public FolderIterator(EmailProvider Context)
            {
                this.Context = Context;
            }

            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                PagingParams = new PagingParams() { PageNumber = 1, PageSize = ProviderQuery.PageSize };
                // Only the custodian rule applies, so ProviderQuery.ParentID does not narrow the
                // folders returned.
                RuleGroup = new RuleGroup()
                {
                    Condition = Condition.And,
                    Rules = new List<Rule>()
                    {
                        new Rule() {
                            Field = "custodianID",
                            Value = Context.Custodian.ID.ToString(),
                            SearchType = SearchType.Terms,
                            Type = FieldDataType.NoAnalysis,
                            Operator = Operator.Equal

                        }
                    }
                };

                return true;
            }

            public override List<Web.Common.FolderItem> GetPageData()
            {
                var itemList = new List<Web.Common.FolderItem>();

                if (FoldersList != null)
                {
                    PagingParams.PageNumber++;
                }

                FoldersList = MailXaminerProxy.GetCustodianFolders(Context.CaseApiProxy, RuleGroup, PagingParams);

                if (FoldersList?.Items?.Count() > 0)
                {
                    foreach (Forensic.IndexerItems.FolderItem item in FoldersList.Items)
                    {
                        itemList.Add(Context.CreateFolderItem(Context.UserEmailID, item));
                    }

                    // Sorting by path applies within one page only; order across pages follows the
                    // paged query.
                    itemList = itemList.OrderBy(f => f.Path).ToList();
                }

                return itemList;
            }

            public override bool HasNextPage()
            {
                // As with mails, this is false until the first page has been fetched.
                return (FoldersList == null) ? false : FoldersList.Pages.HasNextPage;
            }
        }
    }
}
