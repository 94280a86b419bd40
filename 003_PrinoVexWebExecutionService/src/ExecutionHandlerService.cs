/*
 * Runs as a hosted background service that takes commands off a shared handler queue and starts a
 * standard job on its own task for each ExecuteStandardJob command. Jobs are keyed by project, job
 * and resource, so each key runs once at a time. The resource-record methods copy users, sites,
 * teams or groups from the project's source or destination provider into the master repository.
 * Items are read page by page through an iterator, and a factory such as GetUser or GetGroup maps
 * each one onto an existing or new record. Each record is then stamped with the project ID and
 * updated or inserted, and reading the next page overlaps with writing the previous one.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using PrinoVex.Web.ExecutionService;
using System.Diagnostics;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.Google;
using PrinoVex.Web.MicrosoftExchange;
using PrinoVex.Web.Common.Messages;
using PrinoVex.Web.Common;
using PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.ExecutionService.Utility;
using System.Runtime.Loader;
using User = PrinoVex.Web.DataProvider.Model.Master.User;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
        private readonly ILogger<ExecutionHandlerService> _logger;
        private readonly HandlerCommandQueue<HandlerCommand> _handlerCommandQueue;
        public HandlerCommandQueue<HandlerCommand> HandlerCommandsQueue => _handlerCommandQueue;
        private Dictionary<string, object> _instancesClassHolder = new Dictionary<string, object>();
        private object _sync;
        private object _Sync { get => _sync; set => _sync = value; }
        private readonly IServiceProvider _services;
        public IServiceProvider Services => _services;
        /// <summary>
        /// Tasks of jobs now running, keyed "project/job/resource". An entry is added before its
        /// task starts and is removed by that task when it ends, including when it fails.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task> _runningTasks;
        private static readonly object _SyncRoot = new object();
        private readonly AppSettings _AppSettings;

        public ExecutionHandlerService(IServiceProvider services, HandlerCommandQueue<HandlerCommand> handlerCommandQueue, ILogger<ExecutionHandlerService> logger, IOptions<AppSettings> AppSettings)
        {
            _services = services;
            _logger = logger;
            _handlerCommandQueue = handlerCommandQueue;
            _runningTasks = new ConcurrentDictionary<string, Task>();
            _AppSettings = AppSettings.Value;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await ProcessCommandsFromQueue(stoppingToken);
        }

        #region Process Commands from Queue
        private async Task ProcessCommandsFromQueue(CancellationToken cancellationToken)
        {
            // Task.Run moves the blocking loop onto the thread pool. ExecuteAsync therefore hands
            // back an incomplete task at once, and host startup is not held up by the wait for
            // commands.
            await Task.Run(() =>
            {
                while (true)
                {
                    // The loop stops when the host stops: the check, or the wait for the next
                    // command, throws OperationCanceledException out of the task and ends ExecuteAsync.
                    cancellationToken.ThrowIfCancellationRequested();
                    var handlerCommand = _handlerCommandQueue.getTopElement(cancellationToken);
                    // Commands other than ExecuteStandardJob are taken off the queue and dropped
                    // without any action.
                    if (handlerCommand.Command.Equals(Commands.ExecuteStandardJob))
                    {
                        // The returned task is not awaited, so the loop goes straight back to the
                        // queue and jobs with different keys can run at the same time. An
                        // exception inside a job stays in its task and does not stop this loop.
                        ProcessStandardJob(handlerCommand.Parameters);
                    }
                }
            });
        }

        /// <summary>
        /// Runs the standard job on a new task, in this process. A job still running from an
        /// earlier command (the scheduled re-run of unfinished jobs queues it again) is not
        /// started twice: its task is returned.
        /// </summary>
        public Task ProcessStandardJob(HandlerCommandParams commandParameters)
        {
            // Example: project "P1", job "Sync" and resource "Users" give the key "P1/Sync/Users".
            // A second command with the same three values while that task is still running gets
            // the same task back.
            var key = commandParameters.Project.Name + "/" + commandParameters.StandardJobName + "/" + commandParameters.ResourceName;
            if (_runningTasks.TryGetValue(key, out var running) && !running.IsCompleted)
                return running;
            // The task is created unstarted and stored before Start, so the removal in its finally
            // always runs after the entry is in place.
            var t = new Task(() =>
            {
                try { RunStandardJob(commandParameters); }
                finally { _runningTasks.TryRemove(key, out _); }
            });
            _runningTasks[key] = t;
            t.Start();
            return t;
        }
        #endregion

        #region getData_From_Provider_Save_Into_DB
        private User GetUser(IRepository Repository, UserItem UserItem, bool AsSource)
        {
            // Users are matched by source email, ignoring case. An existing user is reused, so its
            // ID and any fields not set below are kept; otherwise a fresh User is filled in.
            var user = Repository.MasterRepo.UserRepo.Get(R => R.SourceEmailID.ToLower() == UserItem.UserEmailID.ToLower());
            if (user == null)
            {
                user = new User();
            }
            user.SourceEmailID = UserItem.UserEmailID;
            user.Name = UserItem.ItemName;
            user.FirstName = UserItem.FirstName;
            user.LastName = UserItem.LastName;
            user.UserInternalID = UserItem.UserInternalID;
            return user;
        }

        private Group GetGroup(IRepository Repository, GroupItem GroupItem, bool AsSource)
        {
            // Both the group and a team with the same source email are looked up, because the team
            // supplies the destination email, destination ID and skip state that the group takes
            // over.
            var group = Repository.MasterRepo.GroupRepo.Get(i => i.SourceEmailID.ToLower() == GroupItem.UserEmailID.ToLower());
            var team = Repository.MasterRepo.TeamRepo.Get(i => i.SourceEmailID.ToLower() == GroupItem.UserEmailID.ToLower());
            if (group == null)
            {
                group = new Group();
            }
            group.Name = GroupItem.ItemName;
            group.SourceEmailID = GroupItem.UserEmailID;
            group.SourceInternalID = GroupItem.ItemID;
            group.IsTeam = GroupItem.IsTeamGroup;
            group.SourceInternalID = GroupItem.ItemID;
            // With no matching team, both destination values become empty strings.
            group.DestinationEmailID = team?.DestinationEmailID ?? "";
            group.DestinationInternalID = team?.DestinationInternalID ?? "";
            // Either skipped state on the team becomes Skipped on the group. In every other case,
            // including when there is no team, the group's status is set to None.
            group.ResourceStatus = (team != null && team.ResourceStatus == ResourceStatus.Skipped) || (team != null && team.ResourceStatus == ResourceStatus.SkippedAndHide) ? ResourceStatus.Skipped : ResourceStatus.None;
            // Unlike ResourceStatus, TeamStatus keeps the difference between Skipped and
            // SkippedAndHide. It is left unchanged when the team is not skipped.
            if (team != null && team.ResourceStatus == ResourceStatus.Skipped)
            {
                group.TeamStatus = TeamStatus.Skipped;
            }
            else if (team != null && team.ResourceStatus == ResourceStatus.SkippedAndHide)
            {
                group.TeamStatus = TeamStatus.SkippedAndHide;
            }
            return group;
        }

        private Team GetTeam(IRepository Repository, TeamItem TeamItem, bool AsSource)
        {
            var team = Repository.MasterRepo.TeamRepo.Get(i => i.SourceEmailID.ToLower() == TeamItem.UserEmailID.ToLower());
            if (team == null)
            {
                team = new Team();
            }
            team.Name = TeamItem.ItemName;
            team.SourceEmailID = TeamItem.UserEmailID;
            team.SourceInternalID = TeamItem.ItemID;
            // A destination name that is already stored is kept, so each new read does not
            // overwrite it. Only a team without one takes the source name.
            team.DestinationName = team.DestinationName ?? TeamItem.ItemName; // If values are not saved yet
            return team;
        }

        private Site GetSite(IRepository Repository, SiteItem SiteItem, bool AsSource)
        {
            // Sites are matched by comparing the stored SourceEmailID with the provider's SiteId,
            // ignoring case.
            var site = Repository.MasterRepo.SiteRepo.Get(i => i.SourceEmailID.ToLower() == SiteItem.SiteId.ToLower());
            if (site == null)
            {
                site = new Site();
            }
            site.SourceUrl = SiteItem.WebUrl;
            site.SourceInternalID = SiteItem.ItemID;
            site.SourceEmailID = SiteItem.SiteId;
            site.Name = SiteItem.ItemName;
            return site;
        }

        #endregion

        #region Process Resource Record
        /// <summary>
        /// Builds a provider facade from the project's default source or destination auth
        /// configuration and provider type, then does the copy through the overload below.
        /// </summary>
        private void ProcessResourceRecordComman<TResource, TProviderItem>(bool AsSource, HandlerCommandParams CommandParameters, IRepository Repository, StandardJob job, ResourceFactory<TResource, TProviderItem> ProcessResourceRecord, ResourceName ResourceName)
            where TResource : Resource, new()
            where TProviderItem : ProviderItem
        {
            IProviderFacade providerFacade = null;
            if (AsSource)
            {
                providerFacade = ProviderFacadesUtil.GetInitializedProviderFacade(CommandParameters.Project.GetDefaultSourceAuthConfig(), CommandParameters.Project.SourceType);
            }
            else
            {
                providerFacade = ProviderFacadesUtil.GetInitializedProviderFacade(CommandParameters.Project.GetDefaultDestinationAuthConfig(), CommandParameters.Project.DestinationType);
            }
            ProcessResourceRecordComman(AsSource, providerFacade, Repository, job, ProcessResourceRecord, CommandParameters, ResourceName);
        }
        private void ProcessResourceRecordComman<TResource, TProviderItem>(bool AsSource, IProviderFacade providerFacade, IRepository Repository, StandardJob job, ResourceFactory<TResource, TProviderItem> ProcessResourceRecord, HandlerCommandParams CommandParameters, ResourceName ResourceName)
            where TResource : Resource, new()
            where TProviderItem : ProviderItem
        {
            Task Task = null;
            IPageIterator<TProviderItem> Iterator = null;
            IResourceRepository<TResource> ResourceRepo = null;
            // Each provider read returns pages of up to 500 items.
            var Query = new ProviderQuery() { PageSize = 500 };
            // The casts through object tie the runtime resource name to the generic types, so
            // ResourceName is expected to match TResource and TProviderItem. A mismatch shows up
            // as an InvalidCastException here, before any page is read.
            switch (ResourceName)
            {
                case ResourceName.Users:
                    Iterator = (IPageIterator<TProviderItem>)(object)providerFacade.ReadUsers(Query);
                    ResourceRepo = (IResourceRepository<TResource>)(object)Repository.MasterRepo.UserRepo;
                    break;
                case ResourceName.Sites:
                    Iterator = (IPageIterator<TProviderItem>)(object)providerFacade.ReadSites(Query);
                    ResourceRepo = (IResourceRepository<TResource>)(object)Repository.MasterRepo.SiteRepo;
                    break;
                case ResourceName.Teams:
                    Iterator = (IPageIterator<TProviderItem>)(object)providerFacade.ReadTeams(Query);
                    ResourceRepo = (IResourceRepository<TResource>)(object)Repository.MasterRepo.TeamRepo;
                    break;
                case ResourceName.Groups:
                    Iterator = (IPageIterator<TProviderItem>)(object)providerFacade.ReadGroups(Query);
                    ResourceRepo = (IResourceRepository<TResource>)(object)Repository.MasterRepo.GroupRepo;
                    break;
                default:
                    throw new NotImplementedException();
            }


            // Because this is a do-while, the first page is always fetched. HasNextPage is asked
            // only after that page's write has been started.
            do
            {

                // The next page is read while the previous page's task is still writing, which
                // overlaps provider and database work. Waiting only after the read keeps at most
                // one page being written, so pages are stored in order.
                var ResourceItems = Iterator.GetPageData();
                // This is null on the first pass, when there is no earlier page to wait for.
                Task?.Wait();
                Task = new Task(() =>
                {
                    foreach (var ResourceItem in ResourceItems)
                    {
                        try
                        {

                            // The factory finds or creates the record and copies the item's values
                            // onto it.
                            var Resource = ProcessResourceRecord(Repository, ResourceItem, AsSource);
                            Resource.ProjectID = CommandParameters.Project.ID;
                            if (AsSource)
                            {
                                // Existence is checked by ID: a record found by the factory is
                                // updated, while a new one is inserted. The source and destination
                                // branches differ only in their log text.
                                if (ResourceRepo.GetExists(R => R.ID == Resource.ID))
                                {
                                    if (Saved(() => ResourceRepo.Update(Resource)))
                                    {
                                    }
                                    else
                                    {

                                        // A failed write is only logged, with the source email,
                                        // and the loop goes on with the next item.
                                        _logger.LogWarning($"Update Failed as source : {Resource.SourceEmailID}");
                                    }
                                }
                                else
                                {
                                    if (Saved(() => ResourceRepo.Insert(Resource)))
                                    {
                                    }
                                    else
                                    {

                                        _logger.LogWarning($"Save Failed as source : {Resource.SourceEmailID}");
                                    }
                                }
                            }
                            else
                            {
                                if (ResourceRepo.GetExists(R => R.ID == Resource.ID))
                                {
                                    if (Saved(() => ResourceRepo.Update(Resource)))
                                    {
                                    }
                                    else
                                    {

                                        _logger.LogWarning($"Update Failed as destination : {Resource.SourceEmailID}");
                                    }
                                }
                                else
                                {
                                    if (Saved(() => ResourceRepo.Insert(Resource)))
                                    {
                                    }
                                    else
                                    {

                                        _logger.LogWarning($"Save Failed as destination : {Resource.SourceEmailID}");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception, for example from the factory, is logged for
                            // that item alone, so one bad item does not stop the rest of the page.
                            _logger.LogError(ex.RecursiveLog());
                        }
                    }
                });
                Task.Start();
            } while (Iterator.HasNextPage());
            // Waits for the last page's writes, so the method returns only after every page has
            // been handled.
            Task.Wait();
        }
        #endregion


        /// <summary>
        /// Runs one repository write; false when the write throws, which is how it fails.
        /// </summary>
        private static bool Saved(Action Write)
        {
            try { Write(); return true; }
            catch { return false; }
        }

        /// <summary>
        /// Gives the provider item the password stored for the destination, and copies the
        /// provider's internal ID back onto the user record. Both objects are changed in place.
        /// </summary>
        private void SetResourcePassword(User UserSource, UserItem UserItem)
        {
            UserItem.Password = UserSource.DestinationPassword;
            UserSource.UserInternalID = UserItem.UserInternalID;
        }
    }
}
