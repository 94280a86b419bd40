/*
 * Mail-item repository contract that adds sync and async lookup of one attachment by ID.
 */
using PrinoVex.Forensic.IndexerItems;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public interface IEmailRepository : IDocumentRepository<MailItem> 
    {
        AttachmentItem GetAttachment(string AttachmentID);

        Task<AttachmentItem> GetAttachmentItemAsync(string AttachmentID);
    }
}
