/*
 * Mirrors the base repository contract, but each operation takes a WorkLoadType first, so one
 * repository serves several workload kinds. It has no paged reads; IBaseProcessedItemRepository
 * adds those.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IBaseWorkLoadTypeRepository<T> where T : BaseEntity
    {
        IEnumerable<T> GetAll(WorkLoadType WorkLoadType);
        IEnumerable<T> Search(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate);
        bool GetExists(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate);
        T Get(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate);
        T GetByID(WorkLoadType WorkLoadType, long ID);
        void Insert(WorkLoadType WorkLoadType, IEnumerable<T> entityList);
        void Insert(WorkLoadType WorkLoadType, T entity);
        void Delete(WorkLoadType WorkLoadType, T entity);
        void Delete(WorkLoadType WorkLoadType, List<T> entityList);
        void Update(WorkLoadType WorkLoadType, T entity);
        void Update(WorkLoadType WorkLoadType, List<T> entityList);
        int GetCount(WorkLoadType WorkLoadType);
        int GetCount(WorkLoadType WorkLoadType, Expression<Func<T, bool>> predicate);
        /// <summary>
        /// Returns a WorkLoadBaseDataProvider for the given workload type, not a single DbContext
        /// as IBaseRepository.GetDbContext does.
        /// </summary>
        WorkLoadBaseDataProvider GetDbContext(WorkLoadType WorkLoadType);
    }
}
