/*
 * Builds Elasticsearch mapping pieces for calendar item fields through NEST descriptors. Two
 * shared sub-field sets give each text property an edge n-gram variant with a separate search
 * analyzer, plus a not_analyzed variant. Each per-field method pairs a property name with one of
 * these sets, using the recipient set for people, resource and time zone fields. Attachments map
 * as a nested type whose file name gets the same pair plus a stemmed sub-field.
 */
using PrinoVex.Forensic.IndexerItems;
using Nest;
using System;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public partial class CalendarRepository : DocumentRepository<CalendarItem>, ICalendarRepository
    {
        /// <summary>
        /// Sub-fields appear under the parent as name.edge_ngrammed and name.not_analyzed, and
        /// queries must address them by those paths.
        /// </summary>
        private static IPromise<IProperties> RecipientFields(PropertiesDescriptor<CalendarItem> f) => f
            .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients"))
            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"));

        /// <summary>
        /// Uses the same two sub-field names as RecipientFields, so queries can target either set
        /// alike; only the analyzers differ.
        /// </summary>
        private static IPromise<IProperties> TextFields(PropertiesDescriptor<CalendarItem> f) => f
            .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
            .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"));

        /// <summary>
        /// The time zone uses the recipient analyzers rather than the general text ones.
        /// </summary>
        private static ITextProperty MapStartTimeZone(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name(n => n.StartTimeZone).Fields(RecipientFields);

        private static ITextProperty MapLocation(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name(n => n.Location).Fields(TextFields);

        private static ITextProperty MapOptionalAttendees(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name(n => n.OptionalAttendees).Fields(RecipientFields);

        private static ITextProperty MapOrganizer(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name(n => n.Organizer).Fields(RecipientFields);

        private static ITextProperty MapRecurrenceString(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name(n => n.RecurrenceString).Fields(TextFields);

        private static ITextProperty MapRequiredAttendees(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name(n => n.RequiredAttendees).Fields(RecipientFields);

        private static ITextProperty MapResources(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name(n => n.Resources).Fields(RecipientFields);

        /// <summary>
        /// A nested mapping keeps each attachment's fields together, so a nested query matches
        /// values from one attachment rather than across several.
        /// </summary>
        private static INestedProperty MapAttachments(NestedPropertyDescriptor<CalendarItem, AttachmentItem> n) =>
            n.Name(c => c.NAttachments).Properties(AttachmentProperties);

        private static IPromise<IProperties> AttachmentProperties(PropertiesDescriptor<AttachmentItem> p) => p
            .Text(MapAttachmentFileName)
            .Object<Attachment>(MapAttachmentObject)
            .Keyword(MapAttachmentKeyword);

        /// <summary>
        /// The file name is itself analyzed with filename_analyzer, and adds a third, stemmed
        /// sub-field beyond the shared pair.
        /// </summary>
        private static ITextProperty MapAttachmentFileName(TextPropertyDescriptor<AttachmentItem> t) => t
            .Name(n => n.FileName)
            .Analyzer("filename_analyzer")
            .Fields(f => f
                .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed"))
                .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search")));
    }
}
