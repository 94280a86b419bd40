/*
 * Provides generic reading, counting, paging and writing over one entity set, and leaves the
 * choice of database to subclasses through GetDbContext. Each operation asks GetDbContext for a
 * context and uses it for that call only. Writes set each entity's state by hand and then call
 * SaveChanges once, so a list insert, update or delete goes out in a single save. Paged reads pass
 * through PrepareQuery, then a dynamic-LINQ sort built from FilterParams, and finally PagedList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public abstract partial class BaseRepository<T> : IBaseRepository<T> where T : BaseEntity
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseRepository()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IEnumerable<T> GetAll()
        {
            // The query is returned without running; rows are read only when the caller enumerates
            // the result.
            return GetDbContext().Set<T>().AsNoTracking();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IEnumerable<T> Search(Expression<Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>().Where(predicate).AsNoTracking();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual PagedList<T> Search(Expression<Func<T, bool>> predicate, PagingParams pagingParams, FilterParams filterParams)
        {
            var query = GetDbContext().Set<T>().Where(predicate).AsNoTracking();

            // The predicate-filtered query is handed on, so filtering, sorting and paging apply to
            // that subset rather than to the whole set.
            return GetAll(pagingParams, filterParams,  query);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool GetExists(Expression<Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>().Where(predicate).AsNoTracking().Any();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Insert(IEnumerable<T> entityList)
        {
            var context = GetDbContext();
            foreach (var item in entityList)
            {
                // Each item is only marked Added here; all of them are written together by the
                // single SaveChanges below.
                context.Entry(item).State = EntityState.Added;
            }
            context.SaveChanges();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Insert(T entity)
        {
            var context = GetDbContext();
            context.Entry(entity).State = EntityState.Added;
            context.SaveChanges();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Delete(T entity)
        {
            var context = GetDbContext();
            context.Entry(entity).State = EntityState.Deleted;
            context.SaveChanges();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Delete(List<T> entityList)
        {
            var context = GetDbContext();
            foreach (var item in entityList)
            {
                context.Entry(item).State = EntityState.Deleted;
            }
            context.SaveChanges();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Update(T entity)
        {
            var context = GetDbContext();
            context.Entry(entity).State = EntityState.Modified;
            context.SaveChanges();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Update(List<T> entityList)
        {
            var context = GetDbContext();
            foreach (var item in entityList)
            {
                // An ID of 0 marks a new row, so a list holding IDs 0 and 5 produces one insert
                // and one update in the same save.
                context.Entry(item).State = item.ID == 0 ? EntityState.Added : EntityState.Modified;
            }
            context.SaveChanges();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual int GetCount()
        {
            return GetDbContext().Set<T>().Count();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual int GetCount(Expression<Func<T, bool>> predicate, FilterParams filterParams = null)
        {
            var query = GetDbContext();

            IQueryable<T> result = null;

            // With no predicate, result stays null and PrepareQuery receives null, the same input
            // GetAll gets when no query is passed.
            if (predicate != null)
                result = query.Set<T>().Where(predicate).AsNoTracking();

            result = PrepareQuery(filterParams, result);
            return result.Count();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual T GetByID(long id)
        {
            // Returns null when no row has the given ID.
            return GetDbContext().Set<T>().FirstOrDefault(T => T.ID == id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Get(Expression<Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>().FirstOrDefault(predicate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual PagedList<T> GetAll(PagingParams pagingParams, FilterParams filterParams, IQueryable<T> query = null)
        {
            query = PrepareQuery(filterParams, query);

            // The ID default is written back into filterParams, so the caller sees "ID" as SortBy
            // afterwards; filterParams must not be null here.
            if (string.IsNullOrEmpty(filterParams.SortBy)) filterParams.SortBy = "ID";

            // The sort is a System.Linq.Dynamic.Core string: SortBy "Name" with Descending true
            // becomes "Name DESC".
            query = filterParams.Descending ? query.OrderBy(filterParams.SortBy + " DESC") : query.OrderBy(filterParams.SortBy + " ASC");

            return new PagedList<T>(query, pagingParams);
        }

        /// <summary>
        /// Subclasses supply the context; the base methods call this once for each operation.
        /// </summary>
        public abstract DbContext GetDbContext();
    }
}
