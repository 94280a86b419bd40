using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.DataProvider.Repositories
{
    /// <summary>
    /// Common repository operation for Resource
    /// </summary>
    /// <typeparam name="TResource"></typeparam>
    public class ResourceRepository<TResource> : BaseResourceRepository<TResource>, IResourceRepository<TResource> where TResource : Resource
    {
        public ResourceRepository(string DomainName, ResourceDBParam ResourceDBParam) : base(DomainName, ResourceDBParam)
        {
        }

        /// <summary>
        /// Get Resource record from Database by SourceEmail ID
        /// </summary>
        /// <param name="SourceID"></param>
        /// <returns></returns>
        public TResource GetBySourceID(string SourceID)
        {
            // Trimmed so stray whitespace in the input still matches; a null SourceID throws here.
            SourceID = SourceID.Trim();
            // Each call opens a new context that is not disposed here.
            return GetDbContext().Set<TResource>().FirstOrDefault(U => U.SourceEmailID == SourceID);
        }

        /// <summary>
        /// Get Resource record from Database by Destination Email ID
        /// </summary>
        /// <param name="DestinationID"></param>
        /// <returns></returns>
        public TResource GetByDestinationID(string DestinationID)
        {
            // A null DestinationID throws on Trim.
            DestinationID = DestinationID.Trim();
            return GetDbContext().Set<TResource>().FirstOrDefault(U => U.DestinationEmailID == DestinationID);
        }

        /// <summary>
        /// Get All Resource record of which MarkedasImportant properity is true
        /// </summary>
        /// <returns></returns>
        public IQueryable<TResource> GetAllImportant()
        {
            return GetDbContext().Set<TResource>().Where(U => U.MarkedAsImportant == true).OrderBy(U=>U.Name);
        }
        /// <summary>
        /// Get all Resource record oredered by Important resource
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<TResource> GetAll()
        {
            // Ordering by the false test puts important rows first, since false sorts before true,
            // then orders by name.
            return GetDbContext().Set<TResource>()
                .OrderBy(U => U.MarkedAsImportant == false)
                .ThenBy(X => X.Name);
        }
        /// <summary>
        /// Get Resource record of which MarkedForExecution properity is true
        /// </summary>
        /// <param name="projectID"></param>
        /// <param name="PagingParams"></param>
        /// <param name="FilterParams"></param>
        /// <returns></returns>
        public PagedList<TResource> GetMarkedForExecution(long projectID, PagingParams PagingParams, FilterParams FilterParams)
        {
            IQueryable<TResource> ResourceItems = GetDbContext()
                .Set<TResource>()
                .AsNoTracking()
                .Where(x=> x.ProjectID == projectID)
                .Where(x => x.MarkedForExecution == true)
                .AsQueryable();
            return GetAll(PagingParams, FilterParams, ResourceItems);
        }
        /// <summary>
        /// Summary report lists resources of the project whose overall status shows a run has
        /// started or ended, then applies paging and filters.
        /// </summary>
        public PagedList<TResource> GetSummaryReport(long projectID, PagingParams PagingParams, FilterParams FilterParams)
        {
            IQueryable<TResource> ResourceItems = GetDbContext()
                .Set<TResource>()
                .AsNoTracking()
                .Where(x => x.ProjectID == projectID)
                .Where(x =>
                    x.OverallStatus == ExecutionStatus.Inprogress
                    || x.OverallStatus == ExecutionStatus.Completed
                    || x.OverallStatus == ExecutionStatus.CompletedWithError
                    || x.OverallStatus == ExecutionStatus.Error
                    || x.OverallStatus == ExecutionStatus.Stopped
                )
                .AsQueryable();
            return GetAll(PagingParams, FilterParams, ResourceItems);
        }

        /// <summary>
        /// Mark all resource for execution
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual int MarkAllForExecution(bool value)
        {
            using (DbContext dbContext = GetDbContext())
            {
                string Query = null;
                // Marks or unmarks every row in the Resource table, regardless of project.
                if (value)
                {
                    Query = $"UPDATE Resource SET MarkedForExecution = 1;";
                }
                else
                {
                    Query = $"UPDATE Resource SET MarkedForExecution = 0;";

                }
                return dbContext.Database.ExecuteSqlRaw(Query);
            }
        }
    }
}
