/*
 * Read-only contract pairing one page of items with its paging information.
 */
using System.Collections.Generic;

namespace PrinoVex.Forensic.Common
{
    public interface IPagedList<T>
    {
        List<T> Items { get; }
        PagingInfo Pages { get; }
    }
}
