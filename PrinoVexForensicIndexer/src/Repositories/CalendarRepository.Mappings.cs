using Nest;
using PrinoVex.Forensic.IndexerItems;
using SysMessagingItems = TORTEZA.SysMessagingItems;

namespace PrinoVex.Forensic.Indexer.Repositories
{
    /// <summary>
    /// The field mappings that MapCalendarProperties lists: each text field gets the sub-fields of
    /// its kind, addresses those of RecipientFields and other text those of TextFields.
    /// </summary>
    public partial class CalendarRepository
    {
        /// <summary>
        /// The whole "To" value, kept for exact matches.
        /// </summary>
        private static ITextProperty MapToSecondaryField(TextPropertyDescriptor<CalendarItem> t) =>
            t.Name("not_analyzed").Analyzer("not_analyzed");

        private static ITextProperty MapCCField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.CC).Fields(RecipientFields);
        private static ITextProperty MapBCCField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.BCC).Fields(RecipientFields);
        private static ITextProperty MapSenderNameField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.SenderName).Fields(TextFields);
        private static ITextProperty MapSenderEmailAddressField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.SenderEmailAddress).Fields(RecipientFields);
        private static ITextProperty MapSentOnBehalfOfNameField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.SentOnBehalfOfName).Fields(TextFields);
        private static ITextProperty MapSentOnBehalfOfEmailAddressField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.SentOnBehalfOfEmailAddress).Fields(RecipientFields);
        private static ITextProperty MapReceivedByNameField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.ReceivedByName).Fields(TextFields);
        private static ITextProperty MapReceivedOnBehalfOfNameField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.ReceivedOnBehalfOfName).Fields(TextFields);
        private static ITextProperty MapOrganizerField(TextPropertyDescriptor<CalendarItem> t) => MapOrganizer(t);
        private static ITextProperty MapRequiredAttendeesField(TextPropertyDescriptor<CalendarItem> t) => MapRequiredAttendees(t);
        private static ITextProperty MapOptionalAttendeesField(TextPropertyDescriptor<CalendarItem> t) => MapOptionalAttendees(t);
        private static ITextProperty MapResourcesField(TextPropertyDescriptor<CalendarItem> t) => MapResources(t);
        private static ITextProperty MapLocationField(TextPropertyDescriptor<CalendarItem> t) => MapLocation(t);
        private static ITextProperty MapRecurrenceStringField(TextPropertyDescriptor<CalendarItem> t) => MapRecurrenceString(t);
        private static ITextProperty MapStartTimeZoneField(TextPropertyDescriptor<CalendarItem> t) => MapStartTimeZone(t);
        private static ITextProperty MapEndTimeZoneField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.EndTimeZone).Fields(RecipientFields);
        private static ITextProperty MapFolderPathField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.FolderPath).Fields(f => f.Text(MapToSecondaryField));
        private static ITextProperty MapCategoriesField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.Categories).Fields(TextFields);
        private static ITextProperty MapConversationTopicField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.ConversationTopic).Fields(TextFields);
        private static ITextProperty MapReplyRecipientNamesField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.ReplyRecipientNames).Fields(RecipientFields);
        private static ITextProperty MapFileNameField(TextPropertyDescriptor<CalendarItem> t) => t.Name(n => n.FileName).Analyzer("filename_analyzer").Fields(TextFields);

        /// <summary>
        /// The folder part of the appointment id is a keyword, so items are found by their folder
        /// exactly.
        /// </summary>
        private static IObjectProperty MapAppointmentId(ObjectTypeDescriptor<CalendarItem, SysMessagingItems.AppointmentID> o) =>
            o.Name(n => n.Appointment_ID).Properties(p => p.Object<SysMessagingItems.FolderID>(fo => fo.Name(n => n.m_objFolderID).Properties(fp => fp.Keyword(k => k.Name(n => n.m_strFolderID)))));

        private static INestedProperty MapEntityMetadata(NestedPropertyDescriptor<CalendarItem, EntityMetadataItem> n) =>
            n.AutoMap().Name(c => c.Entities).Properties(p => p.Keyword(k => k.Name(e => e.Entity)));

        /// <summary>
        /// The text that the attachment pipeline extracts, with the same sub-fields as the bodies.
        /// </summary>
        private static IObjectProperty MapAttachmentObject(ObjectTypeDescriptor<AttachmentItem, Attachment> o) =>
            o.Name(n => n.AttachmentEntry).Properties(p => p.Text(t => t.Name(n => n.Content).Fields(f => f
                .Text(w => w.Name("edge_ngrammed").Analyzer("edge_ngrammed").SearchAnalyzer("edge_ngrammed_search"))
                .Text(w => w.Name("not_analyzed").Analyzer("not_analyzed"))
                .Text(w => w.Name("stemmed").Analyzer("stemmer_edge_ngrammed").SearchAnalyzer("stemmer_edge_ngrammed_search")))));

        private static IKeywordProperty MapAttachmentKeyword(KeywordPropertyDescriptor<AttachmentItem> k) =>
            k.Name(n => n.ID).IgnoreAbove(1024);
    }
}
