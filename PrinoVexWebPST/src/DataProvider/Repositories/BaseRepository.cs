/*
 * Generic data access shared by the per-entity repositories. Each public call builds a fresh
 * PSTDbContext for the stored domain and email, runs one query or one write, and saves at once.
 * Reads come back untracked, so writes attach the given objects anew. Search and GetAll go through
 * PrepareIQueryable, which filters by an optional predicate and sorts by a property chosen by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using Microsoft.EntityFrameworkCore;

using PrinoVex.Web.PST.DataProvider.Model;
using PrinoVex.Web.PST.DataProvider.Model.Paging;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public abstract class BaseRepository<T> : IBaseRepository<T> where T : BaseEntity
    {
        /// <summary>
        /// USer Specific Email ID
        /// </summary>
        private readonly string UserEmailID;
        /// <summary>
        /// Domain Name of the Authenticated User
        /// </summary>
        private readonly string DomainName;

        /// <summary>
        /// The order here is email first, then domain; PSTDbContext takes them the other way round,
        /// and GetDbContext swaps them back.
        /// </summary>
        public BaseRepository(string UserEmailID, string DomainName)
        {
            this.UserEmailID = UserEmailID;
            this.DomainName = DomainName;
        }

        public virtual List<T> GetAll()
        {
            return Search();
        }
        public virtual PagedList<T> GetAll(PagingParams PagingParams)
        {
            return Search(PagingParams);
        }

        /// <summary>
        /// PagedList receives the filtered, sorted query together with PagingParams.
        /// </summary>
        public virtual PagedList<T> Search(PagingParams PagingParams, Expression<Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false)
        {               
            return new PagedList<T>(PrepareIQueryable(OrderBy, OrderDescending, Predicate), PagingParams);
        }
        public virtual List<T> Search(Expression<Func<T, bool>> Predicate = null, string OrderBy = "Name", bool OrderDescending = false)
        {
            return PrepareIQueryable(OrderBy, OrderDescending, Predicate).ToList<T>();
        }

        /// <summary>
        /// For OrderBy "Path" and OrderDescending true, the result equals
        /// Set&lt;T&gt;().Where(Predicate).OrderByDescending(column =&gt; (object)column.Path);
        /// nothing runs until the caller enumerates it.
        /// </summary>
        private IQueryable<T> PrepareIQueryable(string OrderBy = "Name", bool OrderDescending = false, Expression<Func<T, bool>> Predicate = null)
        {
            DbContext DBContext = GetDbContext();

            //To select only if match the expression.
            IQueryable<T> IQuery = null;
            if (Predicate != null)
                IQuery = DBContext.Set<T>().Where(Predicate); 
            else
                IQuery = DBContext.Set<T>();
                   
            // A name that matches no property leaves propertyInfo null, and building the ordering
            // then fails.
            PropertyInfo propertyInfo = typeof(T).GetProperty(OrderBy ?? "Name");
            // The ordering names the property itself, which the database sorts by; a reflection
            // call in it cannot be translated to SQL.
            ParameterExpression column = Expression.Parameter(typeof(T), "column");
            Expression<Func<T, object>> orderBy = Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(column, propertyInfo), typeof(object)), column);
            if (OrderDescending)
                IQuery = IQuery.OrderByDescending(orderBy);
            else
                IQuery = IQuery.OrderBy(orderBy);
            return IQuery;
        }

        public virtual bool GetExists(Expression<Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>()
                                    .Where(predicate)
                                    .Any();
        }

        public virtual void Insert(List<T> entityList)
        {
            DbContext DB = GetDbContext();

            DB.Set<T>().AddRange(entityList);            

            DB.SaveChanges();
        }
        public virtual void Insert(T entity)
        {
            DbContext DB = GetDbContext();

            DB.Set<T>().Add(entity);

            DB.SaveChanges();
        }
        /// <summary>
        /// Remove on a detached entity attaches it and marks it deleted, so only its key needs to
        /// match a stored row.
        /// </summary>
        public virtual void Delete(T entity)
        {
            DbContext DB = GetDbContext();
            DB.Set<T>().Remove(entity);
            DB.SaveChanges();
        }

        public virtual void Delete(List<T> entityList)
        {
            DbContext DB = GetDbContext();
            DB.Set<T>().RemoveRange(entityList);            
            DB.SaveChanges();
        }
        /// <summary>
        /// The entity need not come from a tracked query: setting its state to Modified attaches it
        /// and writes all of its properties, matched by primary key.
        /// </summary>
        public virtual void Update(T entity)
        {
            DbContext DB = GetDbContext();
            DB.Entry(entity).State = EntityState.Modified;
            DB.SaveChanges();

        }

        
        public virtual void Update(List<T> entityList)
        {
            DbContext DB = GetDbContext();
            DB.Set<T>().UpdateRange(entityList);
            DB.SaveChanges();

        }

        public int GetCount()
        {
            return GetDbContext().Set<T>().Count();
        }
        public int GetCount(Expression<Func<T, bool>> predicate)
        {
            return GetDbContext().Set<T>().Where(predicate).Count();
        }
        public T GetByID(long id)
        {
            return GetDbContext().Set<T>().FirstOrDefault(T => T.ID == id);
        }

        /// <summary>
        /// Any failure yields null: text that is not a number, null, a value that overflows a long,
        /// or an exception from the lookup itself. "42" looks up ID 42.
        /// </summary>
        public T GetByID(string id)
        {
            try
            {
                return GetByID(long.Parse(id));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply another context; each call here makes a new context, so
        /// no tracked state is shared between repository calls.
        /// </summary>
        public virtual DbContext GetDbContext()
        {   
            return new PSTDbContext(DomainName, UserEmailID);
        }
    }
}
