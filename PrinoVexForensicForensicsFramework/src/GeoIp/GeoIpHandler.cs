/*
 * Fills in geolocation data for stored entity metadata records whose Action field matches "1" by a
 * StartsWith search. UpdateAllIp pages through the repository 100 records at a time. For each page
 * it builds a fresh consumer pool, feeds every record in, waits for the pool to finish, and then
 * writes back in one update call only the records that received a non-null location.
 * GetGeolocation runs on the consumer side and shares LookedUpEntityMetadataItems with the paging
 * loop, so its adds are locked and the list is cleared after each page's update.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.ForensicsFramework.GeoIp
{
    public class GeoIpHandler
    {
        public IIndexerRepository IndexerRepository { get; private set; }
        public IIPLookup IPLookup { get; private set; }
        private ProducerConsumer<EntityMetadataItem> Lookups;
        /// <summary>
        /// Holds this page's records that got a location; consumers fill it concurrently, and
        /// UpdateAllIp reads and clears it between pages.
        /// </summary>
        private readonly List<EntityMetadataItem> LookedUpEntityMetadataItems;

        public GeoIpHandler(IIndexerRepository IndexerRepository, IIPLookup IPLookup)
        {
            LookedUpEntityMetadataItems = new List<EntityMetadataItem>();
            this.IndexerRepository = IndexerRepository;
            this.IPLookup = IPLookup;

        }

        public async Task UpdateAllIp()
        {
            PagingParams pagingParams;
            RuleGroup ruleGroup = new RuleGroup
            {
                Rules = new List<Rule>
                {
                    new Rule
                    {
                        Field = "Action",
                        Value = 1.ToString(),
                        SearchType = SearchType.StartsWith,
                        Operator = Operator.None
                    }
                }
            };

            pagingParams = new PagingParams
            {
                PageSize = 100,
                PageNumber = 1
            };

            while (true)
            {
                // A new pool is built for each page because the previous one was marked
                // AddingCompleted and waited out at the end of the last iteration; AddLookup and
                // GetGeolocation reach whichever pool this field currently holds.
                this.Lookups = new ProducerConsumer<EntityMetadataItem>("Group1 Consumers", 10, this.GetGeolocation);
                this.Lookups.StartConsumer();

                var pagedListEntityMetadataItems = this.IndexerRepository.EntityMetadataRepo.Search(ruleGroup, pagingParams);

                // A null search result ends the loop with no update call; an empty page still goes
                // through the pool and the update.
                if (null == pagedListEntityMetadataItems) break;
                pagedListEntityMetadataItems.Items.ForEach(AddLookup);

                // Completion is signalled before waiting, and the update runs only after
                // WaitToFinish, so every consumer's additions are in the list when it is saved.
                this.Lookups.AddingCompleted();
                this.Lookups.WaitToFinish();

                await this.IndexerRepository.EntityMetadataRepo.UpdateAsync(LookedUpEntityMetadataItems);
                LookedUpEntityMetadataItems.Clear();

                if (!pagedListEntityMetadataItems.Pages.HasNextPage)
                    break;
                // With PageSize 100, 250 matching records are read as pages 1, 2 and 3, each
                // updated before the next page is fetched.
                pagingParams.PageNumber++;
            }
        }

        /// <summary>
        /// Runs once per queued record. The async lookup is waited on through Result, so an HTTP or
        /// parsing failure surfaces here and is logged through the pool instead of stopping the
        /// page. A null location, as for text that is not an IP address, leaves the record out of
        /// the update.
        /// </summary>
        private void GetGeolocation(EntityMetadataItem EntityMetadataItem)
        {
            try
            {
                EntityMetadataItem.GeoLocation = this.IPLookup.Lookup(EntityMetadataItem.Entity).Result;
                if (null != EntityMetadataItem.GeoLocation)
                {
                    lock (LookedUpEntityMetadataItems)
                    {
                        LookedUpEntityMetadataItems.Add(EntityMetadataItem);
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation logInformation = new LogInformation
                {
                    CategoryType = nameof(GeoIpHandler),
                    FunctionName = nameof(GetGeolocation),
                    Message = $"Failed to fetch geolocation for ip address {EntityMetadataItem.Entity}, cached error response will be stored for future  reference"
                };
                Lookups.WriteLog(ex, logInformation, true);
            }
        }

        private void AddLookup(EntityMetadataItem entityMetadataItem) => Lookups.AddItem(entityMetadataItem);
    }
}
