using Nest;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// Document repository for calendar items
    /// </summary>
    public partial class CalendarRepository : DocumentRepository<CalendarItem>, ICalendarRepository
    {
        
    }
}
