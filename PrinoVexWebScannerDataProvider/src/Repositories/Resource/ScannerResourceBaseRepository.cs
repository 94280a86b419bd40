/*
 * Gives scanner resource repositories their database access. GetDbContext turns the shared
 * RepositoryContext into a fresh SQLite context, and Search builds a filtered, ordered query over
 * it and hands that query to PagedList. The ResourceDBType in the context decides which entity
 * sets exist, so T must be an entity the chosen context maps, since Set<T> is taken from it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Repositories;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public abstract class ScannerResourceBaseRepository<T> : BaseRepository<T>, IScannerResourceBaseRepository<T> where T : BaseEntity
    {
        private readonly RepositoryContext Context;
        protected ScannerResourceBaseRepository(RepositoryContext Context)
        {
            this.Context = Context;
        }
        /// <summary>
        /// Builds a new context on each call, so each query gets its own context and, through the
        /// context constructors, runs EnsureCreated; any ResourceDBType outside the three cases
        /// returns null.
        /// </summary>
        public override DbContext GetDbContext()
        {
            switch (Context.ResourceDBType)
            {
                case Model.ResourceDBType.FileWorkLoad: return new ScannerFileWorkloadDbContext(Context.DatabaseFilePath);
                case Model.ResourceDBType.File: return new ScannerFileDbContext(Context.DatabaseFilePath);
                case Model.ResourceDBType.Workload: return new ScannerWorkloadDbContext(Context.DatabaseFilePath);
                default: break;
            }
            return null;
        }

        /// <summary>
        /// ThenBy has no default but may be null or empty for a single sort key; a null Predicate
        /// leaves every row in the query.
        /// </summary>
        public virtual PagedList<T> Search(PagingParams PagingParams, string ThenBy, Expression<Func<T, bool>> Predicate = null, string OrderBy = "ID", bool OrderDescending = false)
        {
            return new PagedList<T>(PrepareIQueryable(OrderBy, OrderDescending, Predicate, ThenBy), PagingParams);
        }
        private IQueryable<T> PrepareIQueryable(string OrderBy = "ID", bool OrderDescending = false, Expression<Func<T, bool>> Predicate = null, string ThenBy = null)
        {
            var context = GetDbContext();
            IQueryable<T> Data = null;
            PropertyInfo ThenByPropertyInfo = null;
            if (Predicate != null)
            {
                Data = context.Set<T>().Where(Predicate);
            }
            else
            {
                Data = context.Set<T>();
            }
            // The name must match a public property of T exactly, or the ordering lambdas throw
            // when they run.
            var propertyInfo = typeof(T).GetProperty(OrderBy ?? "ID");

            // A ThenBy that names no property leaves ThenByPropertyInfo null, and the secondary
            // key is then dropped without error.
            if (!string.IsNullOrEmpty(ThenBy))
            {
                ThenByPropertyInfo = typeof(T).GetProperty(ThenBy);
            }
            // The secondary key takes the same direction as the primary: OrderBy "Name", ThenBy
            // "ID" and OrderDescending true sort by Name descending, then by ID descending.
            if (OrderDescending)
            {
                if (ThenByPropertyInfo != null)
                {
                    // The sort keys name the columns (EF.Property), so the ordering runs in SQL.
                    Data = Data.OrderByDescending(column => EF.Property<object>(column, propertyInfo.Name)).ThenByDescending(column => EF.Property<object>(column, ThenByPropertyInfo.Name)); ;
                }
                else
                {
                    Data = Data.OrderByDescending(column => (EF.Property<object>(column, propertyInfo.Name))); ;
                }
            }
            else
            {

                if (ThenByPropertyInfo != null)
                {
                    Data = Data.OrderBy(column => EF.Property<object>(column, propertyInfo.Name)).ThenBy(column => EF.Property<object>(column, ThenByPropertyInfo.Name)); ;
                }
                else
                {
                    Data = Data.OrderBy(column => (EF.Property<object>(column, propertyInfo.Name))); ;
                }
            }
            return Data;


        }
    }
}
