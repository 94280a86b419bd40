/*
 * Pages through calendar items in one Exchange folder using the EWS managed API, for the calendar
 * provider that owns it. Initialize must run first: it stores the folder id and builds the view
 * (page size, loaded properties, ascending sort by start time) and the search filter. Each
 * GetPageData call then runs one FindItems with that view and filter, maps the hits to
 * CalendarItem objects and moves the view's offset forward by one page. HasNextPage reads the
 * MoreAvailable flag of the most recent result, so callers alternate GetPageData and HasNextPage
 * until it returns false.
 */
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.MicrosoftExchange
{
    public class CalendarIterator : BasePageIterator<CalendarItem>
    {
        #region "Variable Declaration"
        /// <summary>
        /// Private variable used to get/set parent instance object
        /// </summary>
        private readonly CalendarProvider Context;

        /// <summary>
        /// Private variable used to page size data for folder
        /// </summary>
        private ItemView ItemView;

        /// <summary>
        /// Private variable used to filter collection data for folder.
        /// </summary>
        private SearchFilter.SearchFilterCollection FilterCollection;

        /// <summary>
        /// Private variable used to hold current Folder list.
        /// </summary>
        private FindItemsResults<Item> ItemsResults;

        /// <summary>
        /// Id of the folder searched by FindItems; copied from the query in Initialize.
        /// </summary>
        private string ParentID;

        #endregion "Variable Declaration"

        #region "Constructor"

        /// <summary>
        /// Public constructor used to create new CalendarIterator instance.
        /// </summary>
        /// <param name="Context"></param>
        public CalendarIterator(CalendarProvider Context)
        {
            this.Context = Context;
            //Set user mail id in base
            this.UserEmailID = this.Context.UserEmailID;
            //Set Authenticator instance in base
            this.Authenticator = this.Context.Authenticator;
        }

        #endregion "Constructor"

        #region "PagerController Overrides"

        public override List<CalendarItem> GetPageData()
        {
            // Stays empty when the search returns nothing, so callers get an empty list rather
            // than null.
            List<CalendarItem> CalendarItemList = new List<CalendarItem>();
            try
            {
                // The result is kept in a field because HasNextPage reads it; .Result blocks until
                // the FindItems task finishes.
                ItemsResults = ExchangeHelper.InvokeApiCall<CalendarIterator, FindItemsResults<Item>>(() =>
                {
                    return Context.UserServiceEWS.FindItems(ParentID, FilterCollection, ItemView).Result;
                }, this);

                if (ItemsResults != null && ItemsResults.Items.Count > 0)
                {
                    // IsPartialData is set because only the properties named in the view's
                    // PropertySet were loaded.
                    CalendarItemList = ItemsResults.Items.Select<Item, CalendarItem>((Item Calendar) =>
                    {
                        return new CalendarItem(Context.UserEmailID, Calendar)
                        {
                            ItemID = Calendar.Id.UniqueId,
                            ParentItemID = Calendar.ParentFolderId.UniqueId,
                            ItemName = Calendar.Subject,
                            IsPartialData = true
                        };
                    }).ToList();
                }
                // The offset moves on after every call, even an empty one; with a page size of 50,
                // successive calls read from offsets 0, 50 and 100.
                ItemView.Offset += ItemView.PageSize;
            }
            catch (Exception ex)
            {
                // Any failure, including one inside InvokeApiCall or the mapping, reaches the
                // caller as a ProviderException wrapping UNKNOWN_ERROR.
                throw new ProviderException("Error getting email Items page data", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
            return CalendarItemList;
        }

        /// <summary>
        /// Returns false before the first GetPageData because ItemsResults is still null.
        /// </summary>
        public override bool HasNextPage()
        {
            return ItemsResults != null && ItemsResults.MoreAvailable;
        }

        public override bool Initialize(ProviderQuery ProviderQuery)
        {
            try
            {
                // Both date filters stay null unless the query gives both bounds.
                SearchFilter fromFilter = null, toFilter = null;
                // Or group: an item matches if its class equals any one of the configured classes.
                SearchFilter.SearchFilterCollection CalendarItemClass = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
                // Top-level And: the date bounds and the item class group must all hold.
                this.FilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
                this.ParentID = ProviderQuery.ParentID;

                // A new view starts at offset 0, so calling Initialize again restarts paging from
                // the first item.
                this.ItemView = new ItemView(ProviderQuery.PageSize);
                this.ItemView.PropertySet = new PropertySet(ItemSchema.Id, ItemSchema.Subject, ItemSchema.ParentFolderId, AppointmentSchema.Start, ItemSchema.Size);
                //Add Sort field
                ItemView.OrderBy.Add(AppointmentSchema.Start, SortDirection.Ascending);

                // Giving only From or only To adds no date filter at all; when both are given, the
                // bounds are inclusive and compared in UTC.
                if (ProviderQuery.From.HasValue)
                {
                    if (ProviderQuery.To.HasValue)
                    {
                        fromFilter = new SearchFilter.IsGreaterThanOrEqualTo(AppointmentSchema.Start, ProviderQuery.From.Value.ToUniversalTime());
                        toFilter = new SearchFilter.IsLessThanOrEqualTo(AppointmentSchema.Start, ProviderQuery.To.Value.ToUniversalTime());
                        this.FilterCollection.Add(fromFilter);
                        this.FilterCollection.Add(toFilter);
                    }
                }

                // Each comma-separated entry of ExchangeConstant.CalendarItemClass becomes one
                // equality test on ItemClass.
                foreach (var CalItem in ExchangeConstant.CalendarItemClass.Split(','))
                {
                    SearchFilter DistributionList_CollectionFilter = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, CalItem);
                    CalendarItemClass.Add(DistributionList_CollectionFilter);
                }
                // The final filter is Start >= From And Start <= To And (class = first entry Or
                // class = second entry ...).
                this.FilterCollection.Add(CalendarItemClass);
                return true;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error Initialize event provider", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        #endregion "PagerController Overrides"
    }
}
