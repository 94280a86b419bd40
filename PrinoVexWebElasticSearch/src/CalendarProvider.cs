/*
 * Writes calendar items into an Elasticsearch index through IndexerRepository.CalendarRepo, using
 * the case, custodian, evidence and load settings held by ElasticBaseProvider. Initialize runs the
 * base setup and then creates the calendar index and alias, so it has to precede Write. Write
 * stamps each item with its owners, gives it an evidence-scoped ID, hashes it as the settings ask
 * and inserts it. Close finalizes the calendar index before the base close runs.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Web.Common;
using TORTEZA.MessagingHelper;
using PrinoVex.Forensic.Indexer.Repositories;

namespace PrinoVex.Web.ElasticSearch
{
    public class CalendarProvider : ElasticBaseProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        public override IProvider<CalendarItem> Initialize()
        {
            base.Initialize();
            CreateIndexAndAlias<Forensic.IndexerItems.CalendarItem>(IndexerRepository.CalendarRepo);
            return this;
        }

        #region Read
        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            throw new NotImplementedException();
        }
        public override IPageIterator<CalendarItem> Read(ProviderQuery ProviderQuery)
        {
            throw new NotImplementedException();
        }
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new NotImplementedException();
        }
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Write
        public override CalendarItem Write(CalendarItem Item)
        {
            try
            {
               // Item.Item must hold an indexer CalendarItem, and any other type makes this cast
               // throw InvalidCastException.
               Forensic.IndexerItems.CalendarItem calendarItem = (Forensic.IndexerItems.CalendarItem)Item.Item;
                // Add information to Field Description
                calendarItem.CaseID = this.CaseID;
                calendarItem.CustodianID = this.Custodian.ID;
                calendarItem.EvidenceID = this.Evidence.ID;
                // The ID is the evidence ID followed directly by the item's own ID. For example,
                // evidence "E1" and item "42" give "E142" before sanitizing. The same value goes
                // to the appointment's generic ID and to Item.ItemID, so the two stay in step.
                calendarItem.Appointment_ID.m_strGenericID = this.SenitizeIdForIngestion(string.Format("{0}{1}", Evidence.ID, calendarItem.ID));
               Item.ItemID = this .SenitizeIdForIngestion(string.Format("{0}{1}", Evidence.ID,calendarItem.ID));


                // An empty list replaces null, so the indexed document always carries an
                // attachments collection.
                if (calendarItem.NAttachments == null)
                {
                    calendarItem.NAttachments = new List<Forensic.IndexerItems.AttachmentItem>();
                }

                //We have to hash in case of Ingestion 
                MailManipulator objMailManipulator = new MailManipulator();
                // Each enabled algorithm hashes the same CalendarHashProperties of the item, and a
                // disabled one leaves its hash field unchanged.
                if (LoadSettings.HashSetting.MD5)
                {
                    calendarItem.MD5 = objMailManipulator.GetMD5ValueOfGivenObject(calendarItem, LoadSettings.HashSetting.CalendarHashProperties);
                }
                if (LoadSettings.HashSetting.SHA1)
                {
                    calendarItem.SHA1 = objMailManipulator.GetSHA1ValueOfGivenObject(calendarItem, LoadSettings.HashSetting.CalendarHashProperties);
                }
                if (LoadSettings.HashSetting.SHA256)
                {
                    calendarItem.SHA256 = objMailManipulator.GetSHA256ValueOfGivenObject(calendarItem, LoadSettings.HashSetting.CalendarHashProperties);
                }

                // Processed-item data is synced only after a successful insert, and a false return
                // becomes a ProviderException carrying the calendar insert error code.
                if (IndexerRepository.CalendarRepo.Insert(calendarItem))
                {
                    this.SyncProcessedItemData(Item);
                    return Item;
                }
                else
                {
                    throw new ProviderException(" Error in inserting Calendar in Elastic Search ",
                        new Error(ErrorCode.ESErrorInInsertingCalendar));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        public override Dictionary<string, CalendarItem> Write(List<CalendarItem> Items)
        {
            throw new NotImplementedException();
        }
        #endregion 

        public override bool Close()
        {
            // The calendar index is refreshed and finalized here, before base.Close runs.
            this.RefreshAndFinalizeIndexes<Forensic.IndexerItems.CalendarItem>(IndexerRepository.CalendarRepo,1);

            base.Close();
            return true;
        }
    }
}
