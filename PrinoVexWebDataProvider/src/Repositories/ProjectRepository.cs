/*
 * Loads and saves projects together with their source and destination auth-config lists. Insert
 * and Update both end in the two-argument Update. When asked to, it first syncs execution options
 * by reflection, copying parent settings into nested workloads and folding each account's
 * permission state into a project-level summary. It then compares the incoming auth-config lists
 * with the stored ones, marks each child added, modified or deleted, and saves the project as
 * modified.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.Common;
using System.Runtime.CompilerServices;


namespace PrinoVex.Web.DataProvider.Repositories
{
    public class ProjectRepository : BaseMasterRepository<Project>, IProjectRepository
    {
        /// <summary>
        /// Holds the names of WorkLoadOptions properties that SyncExecutionOption reads by
        /// reflection. Each name must match an existing property holding a WorkLoadOption, because
        /// the GetProperty result is used without a null check.
        /// </summary>
        readonly string[] WorkLoadOptionsProps;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectRepository(string DomainName) : base(DomainName)
        {
            WorkLoadOptionsProps = Constants.WorkLoadOptionsProps;


        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Project GetDefaultProject()
        {
            // The first row comes back with no ordering and is used only for its ID. GetByID
            // reloads it with both auth-config lists, and an empty table yields null.
            var DefaultProject = GetDbContext().Set<Project>().AsNoTracking().FirstOrDefault();
            if (DefaultProject != null) return GetByID(DefaultProject.ID);
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Project GetByID(long id)
        {
            return GetDbContext()
                .Set<Project>()
                .Include(p => p.SourceAuthConfigs)
                .AsNoTracking().Include(p => p.DestinationAuthConfigs)
                .AsNoTracking()
                .Where(T=>T.ID==id)
                .AsNoTracking().FirstOrDefault();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Insert(Project entity)
        {
            // The insert is followed by an update without sync, so the new project's auth configs
            // go through the same add, modify and delete pass as an edit.
            base.Insert(entity);
            Update(entity, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update(Project entity)
        {
            Update(entity, true);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Project entity,bool syncNeeded=false)
        {
            var m_dbContext = GetDbContext();
            var DbProjectEntity = GetByID(entity.ID);
            if (syncNeeded) SyncExecutionOption(entity);
            ProcessAuthCofigRelationship(m_dbContext, entity.SourceAuthConfigs, DbProjectEntity.SourceAuthConfigs);
            ProcessAuthCofigRelationship(m_dbContext, entity.DestinationAuthConfigs, DbProjectEntity.DestinationAuthConfigs);
            // Only the project row is marked here; its children keep the states set by the two
            // calls above when SaveChanges runs.
            m_dbContext.Entry(entity).State = EntityState.Modified;
            m_dbContext.SaveChanges();
            return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAuthCofigRelationship(DbContext m_dbContext,List<ProjectAuthConfig> ToUpdateProjectAuthConfigs, List<ProjectAuthConfig> dbProjectAuthConfigs)
        {
            // A null incoming list returns before the delete pass and leaves stored configs alone,
            // while an empty list marks every stored config deleted.
            if (ToUpdateProjectAuthConfigs == null) return;
            foreach (var p in ToUpdateProjectAuthConfigs.Where(p => p.ID > 0))
            {
                m_dbContext.Entry(p).State = EntityState.Modified;
            }
            // An ID of zero means a new row; an ID below zero falls into neither loop and stays
            // unmarked.
            foreach (var p in ToUpdateProjectAuthConfigs.Where(p => p.ID == 0))
            {
                m_dbContext.Entry(p).State = EntityState.Added;
            }
            if (dbProjectAuthConfigs == null)
                return;
            // For example, stored IDs 3 and 5 with incoming 3 and a new 0 leave 3 modified, the
            // new one added and 5 deleted.
            foreach (var dp in dbProjectAuthConfigs.Where(dp => ToUpdateProjectAuthConfigs.Find(p => p.ID == dp.ID) == null))
            {
                m_dbContext.Entry(dp).State = EntityState.Deleted;
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncExecutionOption(Project entity)
        {
            foreach(var WorkLoad in WorkLoadOptionsProps)
            {
                var executionOption= (WorkLoadOption)entity.WorkLoadOptions.GetType().GetProperty(WorkLoad).GetValue(entity.WorkLoadOptions, null);
                // Nested workloads inherit the parent's filter and mapping settings before
                // permissions are summarised. A null option skips both steps.
                if (executionOption != null && Constants.NestedWorkLoad.ContainsKey(WorkLoad))
                {
                    SetNestedWorkloadOption(entity, executionOption, Constants.NestedWorkLoad[WorkLoad]);
                }
                SyncExecutionOptionAndProjectAuth(entity.SourceAuthConfigs, WorkLoad, true, executionOption);
                SyncExecutionOptionAndProjectAuth(entity.DestinationAuthConfigs, WorkLoad, false, executionOption);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncExecutionOptionAndProjectAuth(List<ProjectAuthConfig> projectAuthConfigs,string WorkLoad,bool IsSource,WorkLoadOption executionOption)
        {
            bool NeedValidation = false, HaveMinimumRequiredPermissions = true, IsAnyAccountHasRequiredPermission=false;
            // Without a project-level option there is nothing to write the summary into, so
            // account options are left as they are.
            if (executionOption == null) return;
            foreach (var projectAuthConfig in projectAuthConfigs)
            {
                var projectAuthOptions = projectAuthConfig.WorkLoadOptions;
                var WorkLoadProp = projectAuthOptions.GetType().GetProperty(WorkLoad);
                if(WorkLoadProp != null)
                {
                    var projectAuthOption = (ProjectAuthWorkLoadOption)WorkLoadProp.GetValue(projectAuthOptions, null);
                    if(executionOption!=null && projectAuthOption!=null)
                    {
                        projectAuthOption.MarkedForExecution = executionOption.MarkedForExecution;
                        projectAuthOption.IsDefault = executionOption.IsDefault;
                        if (projectAuthOption.Permission != null)
                        {
                            // IsRequired follows the project option for every account. The flags
                            // below fold the accounts together: validation counts as done if any
                            // account's is, Value holds only if every account's is true, and
                            // required holds if any account is.
                            projectAuthOption.Permission.IsRequired = executionOption.MarkedForExecution || executionOption.IsDefault;
                            NeedValidation = NeedValidation || projectAuthOption.Permission.IsValidationDone;
                            HaveMinimumRequiredPermissions = projectAuthOption.Permission.Value && HaveMinimumRequiredPermissions;
                            IsAnyAccountHasRequiredPermission = IsAnyAccountHasRequiredPermission || projectAuthOption.Permission.IsRequired;
                        }
                    }
                }
            }
            // For example, two accounts with Value true and false give a summary Value of false.
            // With no account carrying a Permission, Value stays true and the other two flags stay
            // false.
            if (IsSource) {
                executionOption.SourcePermission.IsValidationDone = NeedValidation;
                executionOption.SourcePermission.Value = HaveMinimumRequiredPermissions;
                executionOption.SourcePermission.IsRequired = IsAnyAccountHasRequiredPermission;
            }
            else
            {
                executionOption.DestinationPermission.IsValidationDone = NeedValidation;
                executionOption.DestinationPermission.Value = HaveMinimumRequiredPermissions;
                executionOption.DestinationPermission.IsRequired = IsAnyAccountHasRequiredPermission;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetNestedWorkloadOption(Project entity,WorkLoadOption ParentWorkload, List<string> NestedWorkloadNames)
        {
            foreach(var NestedWorkloadName in NestedWorkloadNames)
            {
                var NestedWorkload = (WorkLoadOption)entity.WorkLoadOptions.GetType().GetProperty(NestedWorkloadName).GetValue(entity.WorkLoadOptions, null);
                NestedWorkload.ApplyDateFilter = ParentWorkload.ApplyDateFilter;
                NestedWorkload.StartDate= ParentWorkload.StartDate;
                NestedWorkload.EndDate = ParentWorkload.EndDate;
                NestedWorkload.UseGroupMapping = ParentWorkload.UseGroupMapping;
                NestedWorkload.MigratePermissions = ParentWorkload.MigratePermissions;
            }
        }
    }
}
