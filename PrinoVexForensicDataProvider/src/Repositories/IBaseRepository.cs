/*
 * Generic data-access contract for any BaseEntity type: listing, paged and filtered listing,
 * predicate or rule-group search, existence checks, lookups, inserts, updates, deletes and counts,
 * with every write offered for one entity or a batch. Most operations have an async twin that
 * returns a Task. GetDbContext exposes the Entity Framework context itself for work outside these
 * methods.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Paging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public interface IBaseRepository<T> where T: BaseEntity
    {
        List<T> GetAll();
        /// <summary>
        /// The optional query defaults to null and lets a caller pass an IQueryable it has already
        /// shaped.
        /// </summary>
        PagedList<T> GetAll(PagingParams pagingParams, FilterParams filterParams, IQueryable<T> query =null);

        List<T> Search(Expression<Func<T, bool>> predicate);
        PagedList<T> Search(Expression<Func<T, bool>> predicate, PagingParams pagingParams, FilterParams filterParams);

        /// <summary>
        /// Searches with a RuleGroup instead of an expression and, unlike the other paged search,
        /// takes no FilterParams.
        /// </summary>
        PagedList<T> Search(RuleGroup RuleGroup, PagingParams pagingParams);

       
        bool GetExists(Expression<Func<T, bool>> predicate);
        T GetByID(long ID);
        T Get(Expression<Func<T, bool>> predicate);

        void Insert(IEnumerable<T> entityList);
        void Insert(T entity);

        void Delete(T entity);
        void Delete(List<T> entityList);

        void Update(T entity);
        void Update(List<T> entityList);

        int GetCount();
        int GetCount(Expression<Func<T, bool>> predicate);
        Task<List<T>> GetAllAsync();
        Task<List<T>> SearchAsync(Expression<Func<T, bool>> predicate);

        Task<bool> GetExistsAsync(Expression<Func<T, bool>> predicate);
        Task<T> GetByIDAsync(long ID);
        Task<T> GetAsync(Expression<Func<T, bool>> predicate);

        Task InsertAsync(IEnumerable<T> entityList);
        Task InsertAsync(T entity);

        Task DeleteAsync(T entity);
        Task DeleteAsync(List<T> entityList);

        Task UpdateAsync(T entity);
        Task UpdateAsync(List<T> entityList);

        Task<int> GetCountAsync();
        Task<int> GetCountAsync(Expression<Func<T, bool>> predicate);

        DbContext GetDbContext();
    }

}
