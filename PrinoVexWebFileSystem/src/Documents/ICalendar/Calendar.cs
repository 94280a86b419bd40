/*
 * Declares enum types for calendar event properties.
 */
namespace PrinoVex.Web.FileSystem.Documents.ICalendar
{
    public enum CalendarBusyStatus
    {
        Free, Tentative, Busy, OOF
    }
    public enum Transparency
    {
        TRANSPARENT, OPAQUE
    }
    public enum Visibility
    {
        PUBLIC, PRIVATE, CONFIDENTIAL
    }
    public enum EventStatus
    {
        /// <summary>
        /// An unassigned EventStatus holds TENTATIVE, the zero member, not NONE.
        /// </summary>
        TENTATIVE, CONFIRMED, CANCELLED, NONE
    }
}
