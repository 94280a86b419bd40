/*
 * Extends the base repository with a paged search that takes an optional predicate, a ThenBy
 * column and an OrderBy column defaulting to ID ascending, returning a PagedList.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories;
using System;
using System.Linq.Expressions;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource {
    public interface IScannerResourceBaseRepository<T> : IBaseRepository<T> where T : BaseEntity {
        PagedList<T> Search(PagingParams PagingParams, String ThenBy, Expression<Func<T, bool>> Predicate = null, string OrderBy = "ID", bool OrderDescending = false);
    }

}
