/*
 * Generic data-access contract for any BaseEntity: unpaged and paged reads, predicate searches,
 * existence checks and counts, single and batch insert, update and delete, and access to the
 * Entity Framework Core DbContext behind it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Paging;
using System.Linq;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IBaseRepository<T> where T : BaseEntity
    {
        IEnumerable<T> GetAll();
        /// <summary>
        /// query lets a caller page a prefiltered IQueryable. It defaults to null.
        /// </summary>
        PagedList<T> GetAll(PagingParams pagingParams, FilterParams filterParams, IQueryable<T> query = null);
        IEnumerable<T> Search(Expression<Func<T, bool>> predicate);
        PagedList<T> Search(Expression<Func<T, bool>> predicate, PagingParams pagingParams, FilterParams filterParams);
        bool GetExists(Expression<Func<T, bool>> predicate);
        T Get(Expression<Func<T, bool>> predicate);
        T GetByID(long ID);
        void Insert(IEnumerable<T> entityList);
        void Insert(T entity);
        void Delete(T entity);
        void Delete(List<T> entityList);
        void Update(T entity);
        void Update(List<T> entityList);
        int GetCount();
        /// <summary>
        /// filterParams may be omitted and then defaults to null.
        /// </summary>
        int GetCount(Expression<Func<T, bool>> predicate,FilterParams filterParams = null);
        /// <summary>
        /// Exposes the context for work that the methods above do not cover.
        /// </summary>
        DbContext GetDbContext();
    }
}
