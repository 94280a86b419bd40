using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using PrinoVex.Forensic.DataProvider.Paging;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public abstract partial class BaseRepository<T>
    {
        /// <summary>
        /// One page of the query, or of all entities when it is null. The FilterQuery pairs whose
        /// key names a property of T must all match ("Name=a&amp;Path=b"), SearchText must occur
        /// in Name, and the rows are sorted by SortBy (ID when empty), descending when asked.
        /// </summary>
        public virtual PagedList<T> GetAll(PagingParams pagingParams, FilterParams filterParams, IQueryable<T> query = null)
        {
            query = query ?? GetDbContext().Set<T>().AsNoTracking();
            filterParams = filterParams ?? new FilterParams();

            var rules = filterParams.GetFiltersFromFitlerQuery()
                .Where(x => IsPropertyPath(x.Key))
                .Select(x => new Rule { Field = x.Key, Value = x.Value })
                .ToList();
            if (rules.Count > 0)
            {
                List<object> values = new List<object>();
                query = query.Where(GetSearchExpression(new RuleGroup { Condition = Condition.And, Rules = rules }, values), values.ToArray());
            }

            if (!string.IsNullOrEmpty(filterParams.SearchText))
            {
                var searchText = filterParams.SearchText;
                query = query.Where(x => x.Name.Contains(searchText));
            }

            var sortBy = string.IsNullOrEmpty(filterParams.SortBy) ? nameof(BaseEntity.ID) : filterParams.SortBy;
            // Like the rule fields, only a property of T may reach the expression text.
            if (!IsPropertyPath(sortBy))
                throw new ArgumentException("Unknown sort field: " + sortBy);
            query = query.OrderBy(sortBy + (filterParams.Descending ? " DESC" : " ASC"));

            return new PagedList<T>(query, pagingParams);
        }
    }
}
