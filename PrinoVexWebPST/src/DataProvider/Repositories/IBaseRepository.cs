/*
 * Declares the generic data access contract for entities keyed by BaseEntity.ID. It covers
 * listing, predicate search with optional paging and ordering, existence and count checks, and
 * lookup by numeric or string ID. It also covers single and batch insert, update and delete, plus
 * access to the underlying DbContext.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.PST.DataProvider.Model;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PrinoVex.Web.PST.DataProvider.Model.Paging;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public interface IBaseRepository<T> where T : BaseEntity
    {
        List<T> GetAll();
        PagedList<T> GetAll(PagingParams PagingParams);
        /// <summary>
        /// Ordering is named by a property string, which defaults to Name, with ascending order
        /// unless OrderDescending is set.
        /// </summary>
        List<T> Search(Expression<Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false);
        PagedList<T> Search(PagingParams PagingParams, Expression<Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false);
        bool GetExists(Expression<Func<T, bool>> predicate);
        T GetByID(long ID);
        T GetByID(string ID);

        void Insert(List<T> entityList);
        void Insert(T entity);
        void Delete(T entity);
        void Delete(List<T> entityList);
        void Update(T entity);
        void Update(List<T> entityList);
        int GetCount();
        int GetCount(System.Linq.Expressions.Expression<Func<T, bool>> predicate);
        /// <summary>
        /// UserRepository casts this result to PSTDbContext to reach the current user.
        /// </summary>
        DbContext GetDbContext();        
    }
}
