using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;
using PrinoVex.Web.MBOX.DataProvider.Model;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    /// <summary>
    /// Base data-access contract for every entity store. T must derive from BaseEntity.
    /// </summary>
    public interface IBaseRepository<T> where T : BaseEntity
    {
        /// <summary>
        /// Returns all entities of type T
        /// </summary>
        /// <returns>List of entities</returns>
        List<T> GetAll();
        /// <summary>
        /// Gets all the entites
        /// </summary>
        PagedList<T> GetAll(PagingParams PagingParams);
        /// <summary>
        /// Returns all the entities which match the predicate passed
        /// </summary>
        List<T> Search(Expression<Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false);
        /// <summary>
        /// OrderBy is a property name given as a string and defaults to "Name". A null predicate
        /// leaves results unfiltered.
        /// </summary>
        PagedList<T> Search(PagingParams PagingParams, Expression<Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false);

        /// <summary>
        /// Checks existence of an entity matching the predicate
        /// </summary>
        bool GetExists(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Gets the entity by the ID specified
        /// </summary>
        T GetByID(long ID);
        /// <summary>
        /// Looks up an entity by an ID given as text rather than as a number.
        /// </summary>
        T GetByID(string ID);

        /// <summary>
        /// Inserts a list of entities
        /// </summary>
        void Insert(List<T> entityList);

        /// <summary>
        /// Inserts a new entity
        /// </summary>
        void Insert(T entity);
        void Delete(T entity);
        void Delete(List<T> entityList);

        void Update(T entity);
        void Update(List<T> entityList);
        /// <summary>
        /// Counts every entity. The overload below counts only those matching the predicate.
        /// </summary>
        int GetCount();
        int GetCount(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// Exposes the underlying EF Core context so callers can work outside this contract.
        /// </summary>
        DbContext GetDbContext();
    }
}
