/*
 * Fills in a mail item's identity fields for the shared mail-container preprocessing: an
 * evidence-scoped folder ID, an item ID built on it, and a normalized folder path.
 */
using AutoMapper;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.ForensicsFramework.Attachments;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;

namespace PrinoVex.Forensic.ForensicsFramework.Preprocessors
{
    public class MailItemPreprocessor : MailContainerPreprocessor<MailItem, TORTEZA.SysMessagingItems.Mail>
    {
        /// <summary>
        /// Without ItemPropertiesForHashing (as for embedded mails), the hash takes the default
        /// properties of a mail.
        /// </summary>
        public MailItemPreprocessor(long CaseID, Evidence Evidence, IMapper Mapper, IAttachmentWriter AttachmentWriter, IIndexerRepository IndexerRepository, List<string> ItemPropertiesForHashing = null)
            : base(CaseID, Evidence, Mapper, AttachmentWriter, IndexerRepository, ItemPropertiesForHashing)
        {
        }

        protected override string GenerateFolderID(MailItem MailItem)
        {
            // Hyphens are stripped, so EvidenceID 7 with raw folder ID "ab-cd" gives "7:abcd".
            return string.Format("{0}:{1}", MailItem.EvidenceID, MailItem.m_objMailID.m_objFolderID.m_strFolderID.Replace("-", string.Empty));
        }

        protected override string GenerateItemID(MailItem MailItem)
        {
            // Reads FolderID instead of recomputing it, so FolderID must already be set; with
            // "7:abcd" and mail ID "12-34" the result is "7:abcd1234".
            return MailItem.FolderID + MailItem.m_objMailID.m_strMailID.Replace("-", string.Empty);
        }

        protected override void SetFolderPath(MailItem MailItem)
        {
            // A null or empty raw path leaves FolderPath unchanged.
            if (!string.IsNullOrEmpty(MailItem.m_strFolderPath))
                MailItem.FolderPath = this.NormalizeFolderPath(MailItem.m_strFolderPath);
        }
    }
}
