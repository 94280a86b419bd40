using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using PrinoVex.Web.FileSystem.DataProvider.Paging;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    /// <summary>
    /// Each call opens its own context, so entities returned by one call are not tracked by the
    /// next.
    /// </summary>
    public abstract class BaseRepository<T> : IBaseRepository<T> where T : BaseEntity
    {
        private readonly string UserEmailID;
        private readonly string DomainName;

        /// <summary>
        /// Both values are passed unchanged to every FileSystemDbContext this repository creates.
        /// </summary>
        public BaseRepository(string DomainName, string UserEmailID)
        {
            this.UserEmailID = UserEmailID;
            this.DomainName = DomainName;
        }

        /// <summary>
        /// Get all entities
        /// </summary>
        /// <returns>List of entities</returns>
        public virtual List<T> GetAll()
        {
            var query = GetDbContext().Set<T>();
            return query.ToList();
        }

        /// <summary>
        /// Return search result if predicate skip and take based on paging params
        /// </summary>
        /// <param name="PagingParams">skip and take</param>
        /// <param name="Predicate">Predicate</param>
        /// <param name="OrderBy">Order By</param>
        /// <param name="OrderDescending">True if OrderBy descending</param>
        /// <returns>Paged List</returns>
        public virtual PagedList<T> Search(PagingParams PagingParams, System.Linq.Expressions.Expression<System.Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false)
        {
            // The total count and the page slice both come from the same filtered, ordered query,
            // so page contents follow OrderBy.
            return new PagedList<T>(PrepareIQueryable(OrderBy, OrderDescending, Predicate), PagingParams);
        }

        /// <summary>
        /// Relative search
        /// </summary>
        /// <param name="OrderBy">result order by property</param>
        /// <param name="OrderDescending">true if order by is descending</param>
        public virtual List<T> Search(System.Linq.Expressions.Expression<System.Func<T, bool>> predicate = null, string OrderBy = "Name", bool OrderDescending = false)
        {
            return PrepareIQueryable(OrderBy, OrderDescending, predicate).ToList();
        }

        /// <summary>
        /// This method applies the predicate and the ordering and returns the query
        /// </summary>
        private IQueryable<T> PrepareIQueryable(string OrderBy = "Name", bool OrderDescending = false, System.Linq.Expressions.Expression<System.Func<T, bool>> Predicate = null)
        {
            var context = GetDbContext();
            IQueryable<T> query = null;
            // A null predicate leaves the whole table in the query.
            if (Predicate != null)
            {
                query = context.Set<T>().Where(Predicate);
            }
            else
            {
                query = context.Set<T>();
            }

            // A null OrderBy falls back to "Name". The ordering names the property itself, which
            // the database sorts by; a reflection call in it cannot be translated to SQL.
            PropertyInfo prop = typeof(T).GetProperty(OrderBy ?? "Name"); // Use reflection to get the property dynamically
            var column = System.Linq.Expressions.Expression.Parameter(typeof(T), "column");
            System.Linq.Expressions.Expression<System.Func<T, object>> expression = System.Linq.Expressions.Expression.Lambda<System.Func<T, object>>(System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(column, prop), typeof(object)), column); // For sorting purpose
            
            // Ordering is always applied, so results never come back unordered.
            if (OrderDescending)
                query = query.OrderByDescending(expression);
            else
                query = query.OrderBy(expression);
            return query;
        }

        /// <summary>
        /// Checks the entity is present in database
        /// </summary>
        public virtual bool GetExists(System.Linq.Expressions.Expression<System.Func<T, bool>> predicate)
        {
            var query = GetDbContext().Set<T>().Where(predicate);
            return query.Any();
        }

        /// <summary>
        /// This method takes the list of items and insert them all at one DB call
        /// </summary>
        /// <param name="entityList">List of items</param>
        public virtual void Insert(List<T> entityList)
        {
            // All items are added before one SaveChanges, so they are written in a single call. An
            // empty list writes nothing.
            var context = GetDbContext();
            context.Set<T>().AddRange(entityList);
            context.SaveChanges();
        }

        /// <summary>
        /// This method will insert the given entity into respective database table
        /// </summary>
        /// <param name="entity">Item</param>
        public virtual void Insert(T entity)
        {
            var context = GetDbContext();
            context.Set<T>().Add(entity);
            context.SaveChanges();
        }

        /// <summary>
        /// This method will delete the given entity from respective database table
        /// </summary>
        /// <param name="entity">Item</param>
        public virtual void Delete(T entity)
        {
            // The entity usually comes from another context, so Remove attaches it here by its key
            // before deleting the row.
            var context = GetDbContext();
            context.Set<T>().Remove(entity);
            context.SaveChanges();
        }

        /// <summary>
        /// try to delete list of item at one database call
        /// </summary>
        public virtual void Delete(List<T> entityList)
        {
            var context = GetDbContext();
            context.Set<T>().RemoveRange(entityList);
            context.SaveChanges();
        }

        /// <summary>
        /// This method will update the existing entity in database
        /// </summary>
        /// <param name="entity">Item</param>
        public virtual void Update(T entity)
        {
            var context = GetDbContext();
            // Marking the entity Modified attaches it and writes every column, not just the
            // changed ones.
            context.Entry(entity).State = EntityState.Modified;
            context.SaveChanges();
        }

        /// <summary>
        /// This method will update the existing entities into database as a bulk update
        /// </summary>
        /// <param name="entityList">List of items</param>
        public virtual void Update(List<T> entityList)
        {
            var context = GetDbContext();
            // UpdateRange attaches each item as modified. Items whose generated key is still unset
            // are inserted instead.
            context.Set<T>().UpdateRange(entityList);
            context.SaveChanges();
        }

        /// <summary>
        /// This method returns the Total number of records in table
        /// </summary>
        public int GetCount()
        {
            return GetDbContext().Set<T>().Count();
        }

        /// <summary>
        /// Return the counts of results
        /// </summary>
        public int GetCount(System.Linq.Expressions.Expression<System.Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>().Where(predicate).Count();
        }

        /// <summary>
        /// Return the single by his ID
        /// </summary>
        public T GetByID(long id)
        {
            // Returns null when no row has that ID.
            return GetDbContext().Set<T>().FirstOrDefault(T => T.ID == id);
        }

        /// <summary>
        /// This method return the T by his ID after converting id into long
        /// </summary>
        public T GetByID(string id)
        {
            // Any failure returns null instead of throwing: null, empty or overflowing text, and
            // any error from the lookup itself.
            try
            {
                var longID = long.Parse(id);
                return GetByID(longID);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get Entity framework dBContext
        /// </summary>
        public virtual DbContext GetDbContext()
        {
            // A new context is created on every call. Changes are never tracked across calls.
            return new FileSystemDbContext(DomainName, UserEmailID);
        }
    }
}
