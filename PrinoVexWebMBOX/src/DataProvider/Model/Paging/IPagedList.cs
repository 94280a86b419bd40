/*
 * Exposes a list of items together with a Paging value describing them.
 */
using System.Collections.Generic;

namespace PrinoVex.Web.MBOX.DataProvider.Model.Paging
{
    public interface IPagedList<T>
    {
        List<T> Items { get; }
        Paging Pages { get; }
    }
}
