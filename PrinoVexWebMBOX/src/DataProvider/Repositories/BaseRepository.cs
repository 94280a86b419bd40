using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;
using PrinoVex.Web.MBOX.DataProvider.Model;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    /// <summary>
    /// Each call opens a fresh context, so entities never stay tracked between calls.
    /// </summary>
    public abstract class BaseRepository<T> : IBaseRepository<T> where T : BaseEntity
    {
        private readonly string UserEmailID;
        private readonly string DomainName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseRepository(string UserEmailID,
            string DomainName)
        {
            this.UserEmailID = UserEmailID;
            this.DomainName = DomainName;
        }

        /// <summary>
        /// All records. Order by default. Used infrequently
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<T> GetAll()
        {
            return Search();
        }

        /// <summary>
        /// All records Ordered and Paginated
        /// </summary>
        /// <param name="PagingParams"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual PagedList<T> GetAll(PagingParams PagingParams)
        {
            return Search(PagingParams);
        }

        /// <summary>
        /// Finds records by condition or all if condition is null. Ordered and Paginated.
        /// All parameters are optional
        /// </summary>
        /// <param name="PagingParams"></param>
        /// <param name="Predicate"></param>
        /// <param name="OrderBy"></param>
        /// <param name="OrderDescending"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual PagedList<T> Search(
            PagingParams PagingParams,
            Expression<Func<T, bool>> Predicate = null,
            string OrderBy = "Name",
            bool OrderDescending = false
        )
        {
            return new PagedList<T>(PrepareIQueryable(OrderBy, OrderDescending, Predicate), PagingParams);
        }

        /// <summary>
        /// Finds records by condition or all if condition is null. Ordered.
        /// All parameters are optional
        /// </summary>
        /// <param name="Predicate"></param>
        /// <param name="OrderBy"></param>
        /// <param name="OrderDescending"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<T> Search(
            Expression<Func<T, bool>> Predicate = null,
            string OrderBy = "Name",
            bool OrderDescending = false)
        {
            return PrepareIQueryable(OrderBy, OrderDescending, Predicate).ToList();
        }

        /// <summary>
        /// Prepare IQueryable
        /// </summary>
        /// <param name="OrderBy"></param>
        /// <param name="OrderDescending"></param>
        /// <param name="Predicate"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        IQueryable<T> PrepareIQueryable(
            string OrderBy = "Name",
            bool OrderDescending = false,
            Expression<Func<T, bool>> Predicate = null)
        {
            DbContext dbContext = GetDbContext();
            // Conditional Executions
            IQueryable<T> iqueryable = null;
            if (Predicate != null)
                iqueryable = dbContext.Set<T>().Where(Predicate);
            else
                iqueryable = dbContext.Set<T>();

           // GetProperty returns null for an unknown name, and building the ordering then throws.
           var propertyInfo = typeof(T).GetProperty(OrderBy ?? "Name");
           // The ordering names the property itself, which the database sorts by; a reflection
           // call in it cannot be translated to SQL.
           var column = Expression.Parameter(typeof(T), "column");
           var orderBy = Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(column, propertyInfo), typeof(object)), column);

           if (OrderDescending)
                iqueryable = iqueryable.OrderByDescending(orderBy);
            else
                iqueryable = iqueryable.OrderBy(orderBy);
            return iqueryable;
        }

        /// <summary>
        /// Return true if any records
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool GetExists(Expression<Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>().Where(predicate).Any();
        }

        /// <summary>
        /// insert a collection of entities
        /// </summary>
        /// <param name="entityList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Insert(List<T> entityList)
        {
            var dbContext = GetDbContext();
            dbContext.Set<T>().AddRange(entityList);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Insert a entity
        /// </summary>
        /// <param name="entity"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Insert(T entity)
        {
            var dbContext = GetDbContext();
            dbContext.Set<T>().Add(entity);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// remove the record of the entity from DB
        /// </summary>
        /// <param name="entity"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Delete(T entity)
        {
            var dbContext = GetDbContext();
            dbContext.Set<T>().Remove(entity);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Mass Delete
        /// </summary>
        /// <param name="entityList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Delete(List<T> entityList)
        {
            var dbContext = GetDbContext();
            dbContext.Set<T>().RemoveRange(entityList);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Update the entity
        /// </summary>
        /// <param name="entity"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Update(T entity)
        {
            var dbContext = GetDbContext();
            // Marking the entity Modified writes every column, because the context does not track
            // what changed.
            dbContext.Entry(entity).State = EntityState.Modified;
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Mass Update
        /// </summary>
        /// <param name="entityList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Update(List<T> entityList)
        {
            var dbContext = GetDbContext();
            // UpdateRange likewise marks every entity and all of its columns as modified.
            dbContext.Set<T>().UpdateRange(entityList);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Return the count
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetCount()
        {
            return GetDbContext().Set<T>().Count();
        }

        /// <summary>
        /// Return the count
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetCount(Expression<Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>().Where(predicate).Count();
        }

        /// <summary>
        /// Return One entity based on the ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetByID(long id)
        {
            // Returns null when no row has this ID.
            return GetDbContext().Set<T>().Where((T) => T.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// Return One entity based on the ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetByID(string id)
        {
            try
            {
                // A non-numeric or out-of-range ID makes long.Parse throw, and the catch then
                // returns null.
                return GetByID(long.Parse(id));
            }
            catch
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual DbContext GetDbContext()
        {
            // A new context each call also runs the constructor's user-row check against the
            // database file.
            MBOXDbContext GmailDbContext = new MBOXDbContext(DomainName, UserEmailID);
            return GmailDbContext;
        }

    }
}
