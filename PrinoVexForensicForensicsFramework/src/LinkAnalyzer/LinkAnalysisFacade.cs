/*
 * Dispatches link analysis to one analyzer per workload (email, calendar, chat, call and SMS),
 * each built once around that workload's document repository. Callers first pass an item to the
 * matching ExtractEntities overload to get its participants. They then hand a participant list and
 * the workload type to GenerateLinkRelations, which picks the analyzer and returns counts of
 * matching documents for each participant pair.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer.WorkloadAnalyzers;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Indexer.Repositories;
using System.Collections.Generic;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer
{
    /// <summary>
    /// This class will act as a universal handler to all availble workload link analyzer
    /// </summary>
    public class LinkAnalysisFacade : ILinkAnalysisFacade
    {
        /// <summary>
        /// Set only in the constructor and kept for the facade's lifetime, so every call for a
        /// workload reuses the same analyzer instance.
        /// </summary>
        protected EmailLinkAnalyzer EmailLinkAnalyzer { get; private set; }
        protected CalendarLinkAnalyzer CalendarLinkAnalyzer { get; private set; }
        protected ChatLinkAnalyzer ChatLinkAnalyzer { get; private set; }
        protected CallLinkAnalyzer CallLinkAnalyzer { get; private set; }
        protected SmsLinkAnalyzer SmsLinkAnalyzer { get; private set; }

        /// <summary>
        /// This constructor will initialize all workload specific link analyzers
        /// </summary>
        public LinkAnalysisFacade(IIndexerRepository IndexerRepository)
        {
            // Each analyzer is given only its own workload's repository, which its counts are
            // later queried against.
            EmailLinkAnalyzer = new EmailLinkAnalyzer(IndexerRepository.EmailRepo);
            CalendarLinkAnalyzer = new CalendarLinkAnalyzer(IndexerRepository.CalendarRepo);
            ChatLinkAnalyzer = new ChatLinkAnalyzer(IndexerRepository.ChatRepo);
            CallLinkAnalyzer = new CallLinkAnalyzer(IndexerRepository.CallRepo);
            SmsLinkAnalyzer = new SmsLinkAnalyzer(IndexerRepository.SmsRepo);
        }

        /// <summary>
        /// This method will extract the participants (entities) of a mail item
        /// </summary>
        public List<EntityMetadataItem> ExtractEntities(MailItem MailItem)
        {
            return this.EmailLinkAnalyzer.ExtractEntities(MailItem);
        }

        /// <summary>
        /// The overloads differ only by item type, so the argument's static type picks the analyzer
        /// without a workload switch.
        /// </summary>
        public List<EntityMetadataItem> ExtractEntities(CalendarItem CalendarItem)
        {
            return this.CalendarLinkAnalyzer.ExtractEntities(CalendarItem);
        }

        public List<EntityMetadataItem> ExtractEntities(ChatItem ChatItem)
        {
            return this.ChatLinkAnalyzer.ExtractEntities(ChatItem);
        }

        public List<EntityMetadataItem> ExtractEntities(CallItem CallItem)
        {
            return this.CallLinkAnalyzer.ExtractEntities(CallItem);
        }

        public List<EntityMetadataItem> ExtractEntities(SmsItem SmsItem)
        {
            return this.SmsLinkAnalyzer.ExtractEntities(SmsItem);
        }

        /// <summary>
        /// Main public method to get entity link relations.
        /// </summary>
        public EntityLinks GenerateLinkRelations(WorkloadType WorkloadType, List<EntityMetadataItem> Participants, RuleGroup AppliedSearchCriteria)
        {
            // The shared base logic pairs every participant with every participant, itself
            // included, and asks the repository for one count per pair. When AppliedSearchCriteria
            // is not null, it is joined to the pair's link rules with And. For example, three
            // participants give nine relations and nine count queries.
            switch (WorkloadType)
            {
                case WorkloadType.Email:
                    return this.EmailLinkAnalyzer.GenerateEntityLinks(Participants, AppliedSearchCriteria);
                case WorkloadType.Calendar:
                    return this.CalendarLinkAnalyzer.GenerateEntityLinks(Participants, AppliedSearchCriteria);
                case WorkloadType.Chat:
                    return this.ChatLinkAnalyzer.GenerateEntityLinks(Participants, AppliedSearchCriteria);
                case WorkloadType.Call:
                    return this.CallLinkAnalyzer.GenerateEntityLinks(Participants, AppliedSearchCriteria);
                case WorkloadType.Sms:
                    return this.SmsLinkAnalyzer.GenerateEntityLinks(Participants, AppliedSearchCriteria);
                default:
                    // Any other workload value returns null rather than an empty EntityLinks, so
                    // callers must check the result before reading EntityRelations.
                    return null;
            }
        }
    }
}
