using PrinoVex.Forensic.IndexerItems;
using System;

namespace PrinoVex.Forensic.ForensicsFramework.Preprocessors
{
    public class MailItemPreprocessor : MailContainerPreprocessor<MailItem, TORTEZA.SysMessagingItems.Mail>
    {
        protected override string GenerateFolderID(MailItem MailItem)
        {
            // Folder IDs combine the evidence ID and the folder ID with hyphens removed, so equal
            // folder IDs from different evidence stay distinct.
            return string.Format("{0}:{1}", MailItem.EvidenceID, MailItem.m_objMailID.m_objFolderID.m_strFolderID.Replace("-", string.Empty));
        }

        protected override string GenerateItemID(MailItem MailItem)
        {
            // Reads FolderID, so the folder ID must already be set before this runs; the mail ID
            // is appended with no separator.
            return MailItem.FolderID + MailItem.m_objMailID.m_strMailID.Replace("-", string.Empty);
        }

        protected override void SetFolderPath(MailItem MailItem)
        {
            // An empty or null source path leaves FolderPath unchanged rather than normalizing an
            // empty string.
            if (!string.IsNullOrEmpty(MailItem.m_strFolderPath))
                MailItem.FolderPath = this.NormalizeFolderPath(MailItem.m_strFolderPath);
        }
    }
}
