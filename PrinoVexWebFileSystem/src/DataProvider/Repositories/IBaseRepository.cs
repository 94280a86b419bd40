using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PrinoVex.Web.FileSystem.DataProvider.Paging;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    /// <summary>
    /// Defines an interface that allows access to the base level basic operations
    /// </summary>
    /// <typeparam name="T">Entity model for the repository</typeparam>
    public interface IBaseRepository<T> where T : BaseEntity
    {
        /// <summary>
        /// Returns all the Records as a list
        /// </summary>
        /// <returns>List of records</returns>
        List<T> GetAll();

        /// <summary>
        /// Returns a List of records based on predicate and sort expression
        /// </summary>
        /// <param name="predicate">A lambda expression from for picking up the attributes as predicate</param>
        /// <param name="OrderBy">Name of the property used for sorting the resultant list</param>
        /// <param name="OrderDescending"> Sorts the Resultant list in Ascending Order if false (default) and Descending if true </param>
        /// <returns>List of Model Entity</returns>
        List<T> Search(Expression<Func<T, bool>> predicate = null, string OrderBy = "Name", bool OrderDescending = false);


        /// <summary>
        /// Performs a predicate search and returns paginated list
        /// </summary>
        /// <param name="PagingParams">Paging Parameters to be overridden</param>
        /// <param name="Predicate">Lamdba Expression containing predicate</param>
        /// <param name="OrderBy">Name of the property used for selecting the order of sort</param>
        /// <param name="OrderDescending">A boolean value to indicate ascending or descending sort</param>
        /// <returns></returns>
        PagedList<T> Search(PagingParams PagingParams, Expression<Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false);


        /// <summary>
        /// returns if the record exists matching the predicate.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        bool GetExists(Expression<Func<T, bool> > predicate);

        /// <summary>
        /// returns a single instance of model.
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        T GetByID(long ID);


        /// <summary>
        /// String-keyed overload of GetByID; the shown code does not say which field the string is
        /// matched against.
        /// </summary>
        T GetByID(string ID);

        /// <summary>
        /// Inserts a list of T entity to database
        /// </summary>
        /// <param name="entityList">List of Entities to be inserted</param>
        void Insert(List<T> entityList);


        /// <summary>
        /// Inserts a T entity to database
        /// </summary>
        /// <param name="entity">T entity to be inserted</param>
        void Insert(T entity);


        /// <summary>
        /// Deletes an entity T from the repository
        /// </summary>
        /// <param name="entity">The entity to be deleted</param>
        void Delete(T entity);


        /// <summary>
        /// Deletes a list of T entity from the repository
        /// </summary>
        /// <param name="entityList"> List of Entity to be deleted</param>
        void Delete(List<T> entityList);

        /// <summary>
        /// Updates an entity T from the repository
        /// </summary>
        /// <param name="entity">T Entity to be updated</param>
        void Update(T entity);



        /// <summary>
        /// Updates a list of entity T from the repository
        /// </summary>
        /// <param name="entityList">List of Entity to be updated</param>
        void Update(List<T> entityList);

        /// <summary>
        /// Counts every record of T in the repository.
        /// </summary>
        int GetCount();

        /// <summary>
        /// Counts only the records matching the predicate.
        /// </summary>
        int GetCount(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Exposes the underlying Entity Framework Core context, so callers can run work that the
        /// methods above do not cover.
        /// </summary>
        DbContext GetDbContext();
    }


}
