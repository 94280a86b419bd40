/*
 * Declares one entry point that extracts entity metadata from mail, calendar, chat, call and SMS
 * items through overloads, and builds entity links from participants for a given workload type and
 * applied search criteria.
 */
using AutoMapper;
using System.Collections.Generic;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer
{
    using Common;
    using DataProvider.Model;
    using IndexerItems;

    public interface ILinkAnalysisFacade
    {
        List<EntityMetadataItem> ExtractEntities(MailItem MailItem);
        List<EntityMetadataItem> ExtractEntities(CalendarItem CalendarItem);
        List<EntityMetadataItem> ExtractEntities(ChatItem ChatItem);
        List<EntityMetadataItem> ExtractEntities(CallItem CallItem);
        List<EntityMetadataItem> ExtractEntities(SmsItem SmsItem);
        EntityLinks GenerateLinkRelations(WorkloadType WorkloadType, List<EntityMetadataItem> Participants, RuleGroup AppliedSearchCriteria);
    }
}
