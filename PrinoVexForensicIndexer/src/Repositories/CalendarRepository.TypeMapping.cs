/*
 * Builds the Elasticsearch mapping for calendar items through NEST. MapCalendarItem lets AutoMap
 * infer a field type for each CalendarItem property, then applies MapCalendarProperties, whose
 * explicit definitions override the inferred ones for the fields they name. The body, subject and
 * recipient text is indexed several ways at once through sub-fields, so one value can be searched
 * by prefix, by stem or unchanged. The other fields, the attachments, the appointment identifier
 * and the entity metadata are passed to the other Map methods of this partial class.
 */
using System;

using PrinoVex.Forensic.IndexerItems;
using Nest;
using SysMessagingItems = TORTEZA.SysMessagingItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    public partial class CalendarRepository : DocumentRepository<CalendarItem>, ICalendarRepository
    {
        /// <summary>
        /// Properties runs after AutoMap so that the explicit definitions replace the inferred
        /// ones; a property not named in MapCalendarProperties keeps the type AutoMap gave it.
        /// </summary>
        private static ITypeMapping MapCalendarItem(TypeMappingDescriptor<CalendarItem> m) => m
            .AutoMap()
            .Properties(MapCalendarProperties);

        /// <summary>
        /// ID is a keyword, so it matches only as a whole value, and a value longer than 1024
        /// characters is not indexed. Body, HTMLBody and RTFBody store term vectors with positions
        /// and offsets on the main field and on each sub-field, which lets highlighting find
        /// matches without analysing the text again. Subject has the same sub-fields without term
        /// vectors, and To uses recipient analyzers for its prefix sub-field. Every analyzer name
        /// must be defined in the index settings, or Elasticsearch rejects the mapping. Because
        /// attachments and entity metadata are nested, a query can require all its conditions to
        /// match within a single entry.
        /// </summary>
        private static IPromise<IProperties> MapCalendarProperties(PropertiesDescriptor<CalendarItem> p) => p
            .Keyword(t => t
                .Name(n => n.ID)
                .IgnoreAbove(1024))
            .Text(t => t
                .Name(n => n.Body)
                .TermVector(TermVectorOption.WithPositionsOffsets)
                .Fields(f => f
                    .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))))
            .Text(t => t
                .Name(n => n.HTMLBody)
                .TermVector(TermVectorOption.WithPositionsOffsets)
                .Fields(f => f
                    .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))))
            .Text(t => t
                .Name(n => n.RTFBody)
                .TermVector(TermVectorOption.WithPositionsOffsets)
                .Fields(f => f
                    .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search").TermVector(TermVectorOption.WithPositionsOffsets))
                    .Text(tt => tt.Name("not_analyzed").Analyzer("not_analyzed").TermVector(TermVectorOption.WithPositionsOffsets))))
            .Text(t => t
                .Name(n => n.Subject)
                .Fields(f => f
                    .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                    .Text(tt => tt.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search"))
                    .Text(k => k.Name("not_analyzed").Analyzer("not_analyzed"))))
            .Text(t => t
                .Name(n => n.To)
                .Fields(f => f
                    .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed_recipients").SearchAnalyzer("edge_ngrammed_search_recipients"))
                    .Text(MapToSecondaryField)))
            .Text(MapCCField)
            .Text(MapBCCField)
            .Text(MapSenderNameField)
            .Text(MapSenderEmailAddressField)
            .Text(MapSentOnBehalfOfNameField)
            .Text(MapSentOnBehalfOfEmailAddressField)
            .Text(MapReceivedByNameField)
            .Text(MapReceivedOnBehalfOfNameField)
            .Text(MapOrganizerField)
            .Text(MapRequiredAttendeesField)
            .Text(MapOptionalAttendeesField)
            .Text(MapResourcesField)
            .Text(MapLocationField)
            .Text(MapRecurrenceStringField)
            .Text(MapStartTimeZoneField)
            .Text(MapEndTimeZoneField)
            .Text(MapFolderPathField)
            .Nested<AttachmentItem>(MapAttachments)
            .Text(MapCategoriesField)
            .Text(MapConversationTopicField)
            .Text(MapReplyRecipientNamesField)
            .Text(MapFileNameField)
            .Object<SysMessagingItems.AppointmentID>(MapAppointmentId)
            .Nested<EntityMetadataItem>(MapEntityMetadata);
    }
}
