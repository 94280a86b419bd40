using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.DataProvider.Model.Case;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class SearchInstanceRepository : BaseCaseContextRepository<SearchInstance>, ISearchInstanceRepository
    {
        public SearchInstanceRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
           
        }
        /// <summary>
        /// In order to open a search panel user need to Open the search instance and then update the order.
        /// </summary>
        /// <param name="searchInstance"></param>
        /// <returns></returns>
        public async Task OpenSearchAsync(SearchInstance searchInstance)
        {
            
                searchInstance.Open = true;
                // A high order puts the newly opened panel after the others, which the renumbering
                // keeps at 1 to n, so it ends up last.
                searchInstance.Order = 1000;
            
            await UpdateAsync(searchInstance);
            await SetSearchInstanceOrder();
             
        }
        /// <summary>
        /// In order to close a search panel user need to close the search instance and then update the order.
        /// </summary>
        /// <param name="searchInstance"></param>
        /// <returns></returns>
        public async Task CloseSearchAsync(SearchInstance searchInstance)
        {
             searchInstance.Open = false;
             // A closed panel drops out of the renumbering, so the remaining open panels close the
             // gap. For example, 1, 2, 3 with 2 closed becomes 1, 2.
             searchInstance.Order = 1000;
            await UpdateAsync(searchInstance);
            await SetSearchInstanceOrder();           
        }
        
        public async Task SetSearchInstanceIsSelectedAsync(SearchInstance searchInstance)
        {
            // Clears every existing selection first, so at most one panel is marked selected
            // afterwards.
            var returnValue = await SearchAsync(SearchInstance => SearchInstance.IsSelected==true);
            foreach (var search in returnValue) {
                search.IsSelected = false;
            }
             await UpdateAsync(returnValue);

            // Runs after the clear, so a panel that was already selected stays selected.
            searchInstance.IsSelected = true;
            await UpdateAsync(searchInstance);

        }
        /// <summary>
        /// Renumbers open panels from 1 in their current order. Closed panels keep whatever order
        /// they were last given.
        /// </summary>
        private async Task SetSearchInstanceOrder()
        {
            int order = 1;
            DbContext dbContext = GetDbContext();
             
            var searchInstanceOpenList = dbContext.Set<SearchInstance>().Where(SearchInstance => SearchInstance.Open == true).OrderBy(SearchInstance => SearchInstance.Order).ToList();

            foreach (var searchInstance in searchInstanceOpenList)
            {
                searchInstance.Order = order;
                order++;
            }
            
            await UpdateAsync(searchInstanceOpenList);
        }
    }
}
