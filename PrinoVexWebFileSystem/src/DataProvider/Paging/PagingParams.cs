namespace PrinoVex.Web.FileSystem.DataProvider.Paging
{
    /// <summary>
    /// This class is used to devide the result set
    /// PageNumber is indicate from where the result set will start returning
    /// PageSize will indicate how many records to return from line number PageNumber
    /// </summary>
    public class PagingParams
    {
        /// <summary>
        /// Indicate page number
        /// </summary>
        private int _pageNumber;
        /// <summary>
        /// Counts from 1, since PagedList skips (PageNumber - 1) full pages. The value is not
        /// range-checked here.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return this._pageNumber;
            }

            set
            {
                this._pageNumber = value;
            }
        }

        /// <summary>
        /// Indicate take
        /// </summary>
        private int _pageSize;
        /// <summary>
        /// A value below 1 makes PagedList return the whole result set.
        /// </summary>
        public int PageSize
        {
            get
            {
                return this._pageSize;
            }

            set
            {
                this._pageSize = value;
            }
        }

        public PagingParams()
        {
            // Defaults to the first page of five items.
            _pageNumber = 1;
            _pageSize = 5;
        }
    }
}
