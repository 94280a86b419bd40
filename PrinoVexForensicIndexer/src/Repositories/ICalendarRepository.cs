/*
 * Calendar-item repository contract that adds sync and async lookup of a single attachment by ID.
 */
using System.Threading.Tasks;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public interface ICalendarRepository : IDocumentRepository<CalendarItem>
    {
        AttachmentItem GetAttachment(string AttachmentID);

        Task<AttachmentItem> GetAttachmentItemAsync(string AttachmentID);
    }
}
