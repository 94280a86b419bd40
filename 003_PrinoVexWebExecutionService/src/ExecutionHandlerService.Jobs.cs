using System;
using System.Linq;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.EmbeddedContent.Service;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ExecutionService.Utility;
using PrinoVex.Web.ProviderFacade;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
        /// <summary>
        /// Runs one standard job of the queue in this process: the job's row (by name and
        /// resource, in the project's workspace) is Running while its method works, then Completed,
        /// or Failed with the error. A command whose job has no row is logged and dropped.
        /// </summary>
        private void RunStandardJob(HandlerCommandParams c)
        {
            IRepository repository = null;
            StandardJob job = null;
            Error error = null;
            try
            {
                repository = new Repository(c.Project.Name);
                job = repository.MasterRepo.StandardJobRepo.GetbyName(c.StandardJobName, c.ResourceName);
                if (job == null)
                {
                    _logger.LogError($"No standard job {c.StandardJobName}/{c.ResourceName} in {c.Project.Name}");
                    return;
                }
                job.Status = JobStatus.Running;
                job.Error = null;
                job.CompletedWork = job.TotalWork = 0;
                job.StartedOn = job.LastUpdatedOn = DateTime.Now;
                repository.MasterRepo.StandardJobRepo.Update(job);
                // The methods below name the resource kind in one form each; the route may give any.
                RunJob(new HandlerCommandParams { Project = c.Project, StandardJobName = c.StandardJobName, ResourceName = ResourceKind(c.ResourceName), Context = c.Context }, repository, job);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Standard job {c.StandardJobName}/{c.ResourceName} failed");
                error = new Error(ErrorCode.INTERNAL_SERVER_ERROR, ex);
            }
            finally
            {
                if (job != null)
                {
                    job.Status = error == null ? JobStatus.Completed : JobStatus.Failed;
                    job.Error = error;
                    job.LastUpdatedOn = job.CompletedOn = DateTime.Now;
                    repository.MasterRepo.StandardJobRepo.Update(job);
                }
            }
        }

        /// <summary>
        /// Sends the job to the method that does it, for its kind of resource.
        /// </summary>
        private void RunJob(HandlerCommandParams c, IRepository r, StandardJob job)
        {
            switch ((c.StandardJobName, c.ResourceName))
            {
                case (StandardJobName.FetchSourceResources, ResourceName.User): ProcessResourceRecordComman<User, UserItem>(true, c, r, job, GetUser, ResourceName.Users); break;
                case (StandardJobName.FetchSourceResources, ResourceName.Group): ProcessResourceRecordComman<Group, GroupItem>(true, c, r, job, GetGroup, ResourceName.Groups); break;
                case (StandardJobName.FetchSourceResources, ResourceName.Team): ProcessResourceRecordComman<Team, TeamItem>(true, c, r, job, GetTeam, ResourceName.Teams); break;
                case (StandardJobName.FetchSourceResources, ResourceName.Site): ProcessResourceRecordComman<Site, SiteItem>(true, c, r, job, GetSite, ResourceName.Sites); break;
                case (StandardJobName.ImportResourceMappings, ResourceName.User): ProcessUserSourceTagsCSVForCobra(c, r, job); break;
                case (StandardJobName.ImportResourceMappings, ResourceName.Group): ProcessGroupSourceTagsCSVForCobra(c, r, job); break;
                case (StandardJobName.ImportResourceMappings, ResourceName.Team): ImportTeams(c, r, job, 2); break;
                case (StandardJobName.ImportResourceMappings, ResourceName.Site): ImportSites(c, r, job, 3); break;
                case (StandardJobName.ValidateResources, ResourceName.User): ValidateMarkedResources<User, UserItem>(c, r, job, false, 1, ValidateUserResource); break;
                case (StandardJobName.ValidateResources, ResourceName.Group): ValidateMarkedResources<Group, GroupItem>(c, r, job, true, 2, ValidateGroupResource); break;
                case (StandardJobName.ValidateResources, ResourceName.Team): ValidateMarkedResources<Team, TeamItem>(c, r, job, true, 2, ValidateTeamResource); break;
                case (StandardJobName.ValidateResources, ResourceName.Site): ValidateMarkedResources<Site, SiteItem>(c, r, job, true, 2, ValidateSiteResource); break;
                case (StandardJobName.StartExecution, _): StartProcessing(c, r, job); break;
                case (StandardJobName.StopExecution, _): StopProcessing(c, job); break;
                case (StandardJobName.GenerateDetailedReport, _): GenerateWorkloadReport(c, r, job); break;
                case (StandardJobName.CreateResources, ResourceName.User): CreateResources<User, UserItem>(c, r, job, ResourceName.UserResource, new ConverterInfo { Expression = WorkLoadType.User }, false, SetResourcePassword); break;
                case (StandardJobName.CreateResources, ResourceName.Group): CreateResources<Group, GroupItem>(c, r, job, ResourceName.GroupResource, new ConverterInfo { Expression = WorkLoadType.Group, UserGeneric = true }, true); break;
                case (StandardJobName.CreateResources, ResourceName.Team): CreateResources<Team, TeamItem>(c, r, job, ResourceName.TeamResource, new ConverterInfo { Expression = WorkLoadType.Team }, true); break;
                case (StandardJobName.CreateResources, ResourceName.Site): CreateResources<Site, SiteItem>(c, r, job, ResourceName.WebCollectionResource, new ConverterInfo { Expression = WorkLoadType.Site }, false); break;
                case (StandardJobName.MarkMigrationCompleted, _): MarkForExecutionGroups(c, r, job); break;
                default: throw new NotSupportedException($"No standard job {c.StandardJobName} for {c.ResourceName}");
            }
        }

        /// <summary>
        /// User, Group, Team or Site for any name of that kind (USER, Users, UserResource, ...;
        /// Everyone, the users live processing runs, is User); other names as they are.
        /// </summary>
        private static ResourceName ResourceKind(ResourceName Name)
        {
            switch (Name)
            {
                case ResourceName.USER: case ResourceName.Users: case ResourceName.UserResource: case ResourceName.Everyone: return ResourceName.User;
                case ResourceName.GROUP: case ResourceName.Groups: case ResourceName.GroupResource: return ResourceName.Group;
                case ResourceName.TEAM: case ResourceName.Teams: case ResourceName.TeamResource: return ResourceName.Team;
                case ResourceName.SITE: case ResourceName.Sites: case ResourceName.WebCollectionResource: return ResourceName.Site;
                default: return Name;
            }
        }

        /// <summary>
        /// Stops the execution that StartProcessing runs for the job's resource in this project.
        /// </summary>
        private void StopProcessing(HandlerCommandParams c, StandardJob job)
        {
            dynamic handler = GetProcessHandlerPackageInfoForKey(c.Project.Name + EmbeddedProcessHandlerFactory.BackGroundTaskSubFolder() + job.ResourceName.ToString());
            if (handler == null)
            {
                throw new InvalidOperationException($"No execution of {job.ResourceName} has run in this project.");
            }
            handler.Stop();
        }

        /// <summary>
        /// Makes the resources marked for execution on the destination, a page at a time through
        /// Process: the destination's resources are read first, so that one already there is
        /// matched rather than made again. The facades' Read{Kind}, Write{Kind} and the converter's
        /// Convert for the item type do the work.
        /// </summary>
        private void CreateResources<TResource, TItem>(HandlerCommandParams c, IRepository repository, StandardJob job, ResourceName Name,
            ConverterInfo ConverterInfo, bool UseInternalID, ResourceItemMapper<TResource, TItem> PreProcess = null)
            where TResource : Resource
            where TItem : ProviderItem
        {
            var Source = ProviderFacadesUtil.GetInitializedProviderFacade(c.Project.GetDefaultSourceAuthConfig(), c.Project.SourceType);
            var Destination = ProviderFacadesUtil.GetInitializedProviderFacade(c.Project.GetDefaultDestinationAuthConfig(), c.Project.DestinationType);
            var DBParam = DataProviderHelper.PrepareResourceDBParam<TResource>();
            HandlerHelper.GetProviderConverterAndModuleSettings(c.Project.SourceType, c.Project.DestinationType, DBParam, out IProviderItemConveter Converter, out ModuleSettings Settings);
            Converter.TeamCollection = repository.MasterRepo.TeamRepo.GetAll().ToList();
            string Kind = Helper.GetResourName(typeof(TResource).FullName);
            var Read = typeof(IProviderFacade).GetMethod("Read" + Kind, new[] { typeof(ProviderSelect) });
            var Write = typeof(IProviderFacade).GetMethod("Write" + Kind, new[] { typeof(TItem) });
            var Convert = typeof(IProviderItemConveter).GetMethod("Convert", new[] { typeof(TItem), typeof(ConverterParam) });
            var DestinationItems = ProviderFacadesUtil.GetResources<TItem>(Destination, Name);
            var ResourceRepo = repository.MasterRepo.GetResourceRepo<TResource>(DBParam);
            var Paging = new PagingParams { PageNumber = 1, PageSize = 50 };
            PagedList<TResource> Page;
            do
            {
                Page = ResourceRepo.GetMarkedForExecution(c.Project.ID, Paging, new FilterParams());
                if (Page?.Items == null)
                    return;
                job.TotalWork = Page.Pages.TotalItems;
                Process(Page, DestinationItems, UseInternalID, Read, Source, PreProcess, ConverterInfo, Converter, Convert, Settings, Write, Destination, repository, Name, job, ResourceRepo);
                Paging.PageNumber++;
            } while (Page.Pages.HasNextPage);
        }
    }

    /// <summary>
    /// How CreateResources converts: the workload its ConverterParam names, and whether a resource
    /// read by its address gives the read ID to the teams of that address (groups).
    /// </summary>
    public class ConverterInfo
    {
        public WorkLoadType Expression { get; set; }
        public bool UserGeneric { get; set; }
    }
}
