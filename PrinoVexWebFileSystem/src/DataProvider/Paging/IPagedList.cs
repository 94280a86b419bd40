using System.Collections.Generic;

namespace PrinoVex.Web.FileSystem.DataProvider.Paging
{
        /// <summary>
        /// Defines settings for paged lists and result sets.
        /// </summary>
        public interface IPagedList<T>
        {
            /// <summary>
            /// Gets the contained result set in the current paged list.
            /// </summary>
            List<T> Items { get; }

            /// <summary>
            /// Gets information about the current paged resultset.
            /// </summary>
            Paging Pages { get; }
        }

}
