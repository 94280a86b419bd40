/*
 * Generic create, read, update and delete operations for any BaseEntity type, where every method
 * first asks GetDbContext for a data provider matching the given WorkLoadType and then works
 * through that provider's Set<T>. Providers are built fresh per call on the one shared Context,
 * with automatic change detection off and no-tracking queries as the default. Reads add
 * AsNoTracking, so returned entities are detached. Writes therefore mark each entity's state
 * explicitly through Entry and call SaveChanges at once, so every write method commits on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class BaseWorkLoadTypeRepository<T> :
       IBaseWorkLoadTypeRepository<T>
                    where T : BaseEntity
    {
        /// <summary>
        /// Shared context handed to each data provider that GetDbContext creates; the repository
        /// keeps no other state.
        /// </summary>
        public readonly ResourceWorkLoadDataProviderContext Context;
        public BaseWorkLoadTypeRepository(ResourceWorkLoadDataProviderContext UserDataProviderContext)
        {
            this.Context = UserDataProviderContext;
        }

        public virtual IEnumerable<T> GetAll(WorkLoadType WorkLoadType)
        {
            // The query is deferred: nothing runs against the database until the caller enumerates
            // the result.
            return GetDbContext(WorkLoadType).Set<T>().AsNoTracking();
        }

        public virtual IEnumerable<T> Search(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate)
        {
            return GetDbContext(WorkLoadType).Set<T>().Where(predicate).AsNoTracking();
        }

        public virtual bool GetExists(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate)
        {
            // Any is translated to an existence check, so no rows are materialised; when nothing
            // matches it returns false.
            return GetDbContext(WorkLoadType).Set<T>().Where(predicate).AsNoTracking().Any();
        }

        public virtual void Insert(WorkLoadType WorkLoadType, IEnumerable<T> entityList)
        {
            var WorkLoadBaseDataProvider = GetDbContext(WorkLoadType);
            // An empty list still reaches SaveChanges, which then has nothing to write.
            foreach (var entity in entityList)
            {
                // Setting the state attaches the entity even though the provider tracks nothing
                // from queries; with change detection off, this explicit state is what SaveChanges
                // acts on.
                WorkLoadBaseDataProvider.Entry<T>(entity).State = EntityState.Added;
            }
            WorkLoadBaseDataProvider.SaveChanges();
        }

        public virtual void Insert(WorkLoadType WorkLoadType, T entity)
        {
            var WorkLoadBaseDataProvider = GetDbContext(WorkLoadType);
            WorkLoadBaseDataProvider.Entry<T>(entity).State = EntityState.Added;
            WorkLoadBaseDataProvider.SaveChanges();
        }

        public virtual void Delete(WorkLoadType WorkLoadType, T entity)
        {
            var WorkLoadBaseDataProvider = GetDbContext(WorkLoadType);
            // The entity does not have to come from this provider: attaching it as Deleted makes
            // SaveChanges issue a delete for its key.
            WorkLoadBaseDataProvider.Entry<T>(entity).State = EntityState.Deleted;
            WorkLoadBaseDataProvider.SaveChanges();
        }
        public virtual void Delete(WorkLoadType WorkLoadType, List<T> entityList)
        {
            var WorkLoadBaseDataProvider = GetDbContext(WorkLoadType);
            foreach (var entity in entityList)
            {
                WorkLoadBaseDataProvider.Entry<T>(entity).State = EntityState.Deleted;
            }
            WorkLoadBaseDataProvider.SaveChanges();
        }

        public virtual void Update(WorkLoadType WorkLoadType, T entity)
        {
            var WorkLoadBaseDataProvider = GetDbContext(WorkLoadType);
            // Modified marks every mapped property as changed, so the whole row is rewritten from
            // the entity's current values.
            WorkLoadBaseDataProvider.Entry<T>(entity).State = EntityState.Modified;
            WorkLoadBaseDataProvider.SaveChanges();
        }
        public virtual void Update(WorkLoadType WorkLoadType, List<T> entityList)
        {
            var WorkLoadBaseDataProvider = GetDbContext(WorkLoadType);
            foreach (var entity in entityList)
            {
                // ID 0 is taken as a new row: an entity with ID 0 is inserted, while one with ID
                // 42 is updated, all in one SaveChanges.
                WorkLoadBaseDataProvider.Entry<T>(entity).State = (entity.ID == 0) ? EntityState.Added : EntityState.Modified;
            }
            WorkLoadBaseDataProvider.SaveChanges();
        }

        public virtual int GetCount(WorkLoadType WorkLoadType)
        {
            // Unlike GetAll, the count runs immediately and returns the total for the whole set in
            // this provider.
            return GetDbContext(WorkLoadType).Set<T>().Count();
        }

        public virtual int GetCount(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate)
        {
            return GetDbContext(WorkLoadType).Set<T>().Where(predicate).Count();
        }

        public T GetByID(WorkLoadType WorkLoadType, long id)
        {
            // Returns null when no row has this ID, since T is a class deriving from BaseEntity;
            // the entity comes back untracked because of the provider's default.
            return GetDbContext(WorkLoadType).Set<T>().FirstOrDefault(T => T.ID == id);
        }

        public T Get(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate)
        {
            return GetDbContext(WorkLoadType).Set<T>().FirstOrDefault(predicate);
        }

        public WorkLoadBaseDataProvider GetDbContext(WorkLoadType WorkLoadType)
        {
            WorkLoadBaseDataProvider WorkLoadBaseDataProvider = null;
            // Email gets EmailDataProvider, a subclass; every other listed type gets the base
            // provider constructed with that type, e.g. Task yields a provider built with
            // WorkLoadType.Task.
            switch (WorkLoadType)
            {
                case WorkLoadType.Document:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.Document);
                    break;
                case WorkLoadType.Email:
                    WorkLoadBaseDataProvider = new EmailDataProvider(Context);
                    break;
                case WorkLoadType.Calendar:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.Calendar);
                    break;
                case WorkLoadType.Contact:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.Contact);
                    break;
                case WorkLoadType.Category:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.Category);
                    break;
                case WorkLoadType.Task:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.Task);
                    break;
                case WorkLoadType.GroupMember:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.GroupMember);
                    break;
                case WorkLoadType.TeamMember:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.TeamMember);
                    break;
                case WorkLoadType.TeamChannel:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.TeamChannel);
                    break;
                case WorkLoadType.TeamChannelMessage:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.TeamChannelMessage);
                    break;
                case WorkLoadType.TeamChannelFile:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.TeamChannelFile);
                    break;
                case WorkLoadType.SiteDocumentLibrary:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.SiteDocumentLibrary);
                    break;
                case WorkLoadType.SiteDocumentLibraryFile:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.SiteDocumentLibraryFile);
                    break;
                case WorkLoadType.SiteGenericList:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.SiteGenericList);
                    break;
                case WorkLoadType.SiteGenericListItem:
                    WorkLoadBaseDataProvider = new WorkLoadBaseDataProvider(Context, WorkLoadType.SiteGenericListItem);
                    break;
            }
            // A WorkLoadType not listed above leaves the variable null, so this line throws
            // NullReferenceException.
            WorkLoadBaseDataProvider.ChangeTracker.AutoDetectChangesEnabled = false;
            // No-tracking by default means queries without AsNoTracking, such as GetByID and
            // GetCount, also leave entities detached, which is why writes set entry state
            // directly.
            WorkLoadBaseDataProvider.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            return WorkLoadBaseDataProvider;
        }
    }
}
