/*
 * Validates Team, Site and Group resources of a project against item lists read from the source
 * and destination, one resource per call. Each validator finds the resource's source and
 * destination items by case-insensitive comparison, records their internal IDs, and has
 * PermissionUtil set the resource's workload options and execution permissions from what was
 * found. Teams and sites that may be read at the source also have their channels, lists or
 * libraries fetched through a provider and written to a repository for that resource, keeping
 * values stored by earlier runs. Every validator then computes a validation status, adds the
 * resource to the context's shared pending list under a lock on the StandardJob, counts the work,
 * and saves the list and the job once more than ten seconds have passed since the last save.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Quartz;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionService.Utility;

using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.SysMicrosoft;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;



namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
        /// <summary>
        /// Matches the team by name to source and destination items, syncs its permissions,
        /// refreshes its channel records when the source may be read, then queues the team for a
        /// batched save. The context's pending list and StandardJob are shared with other calls
        /// that use the same job.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateTeamResource(ResourceValidateContext<Team, TeamItem> c)
        {
            var Team = c.Resource;
            // Case is ignored when matching by name; if several items share the name the first
            // wins, and no match leaves sourceTeam null.
            var sourceTeam = c.SourceResourceItems.FirstOrDefault(e => string.Equals(e.ItemName, Team.Name, StringComparison.InvariantCultureIgnoreCase));
            // The workload options are synced from the project first. In the two permission syncs
            // that follow, the second flag is true for the source side and false for the
            // destination side, and the third flag records whether a match was found.
            PermissionUtil.SyncResourceWorkLoadOptionsWithProjectOptions(Team, c.Project, true, true);

            if (sourceTeam != null)
            {
                Team.SourceInternalID = sourceTeam.ItemID;
                // Name takes the source item's spelling, so the destination lookup below and every
                // later use see it; for example, a stored "sales" matched to the source item
                // "Sales" becomes "Sales".
                Team.Name = sourceTeam.ItemName;

                PermissionUtil.SyncResourceExecutionOptionPermissions(Team, true, true);
            }
            else
            {
                PermissionUtil.SyncResourceExecutionOptionPermissions(Team, true, false);
            }

            // This lookup runs after the rename, so it compares against the source spelling, still
            // ignoring case.
            var destTeam = c.DestinationResourceItems.FirstOrDefault(e => e.ItemName.Equals(Team.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destTeam != null)
            {
                Team.DestinationInternalID = destTeam.ItemID;

                // A team already marked Provision keeps that status, and any other status becomes
                // AlreadyExsist when the destination has the team. Without a destination match the
                // status is left as it was.
                if (Team.ResourceStatus != ResourceStatus.Provision)
                {
                    Team.ResourceStatus = ResourceStatus.AlreadyExsist;
                }

                PermissionUtil.SyncResourceExecutionOptionPermissions(Team, false, true);
            }
            else
            {
                PermissionUtil.SyncResourceExecutionOptionPermissions(Team, false, false);
            }

            // Channel records are refreshed only when the team may be read at the source.
            // SourceInternalID is then the matched source ID, or the stored value if no source
            // item matched.
            if (Team.WorkLoadOptions.Team.SourcePermission.Value)
            {
                var teamChannelsProvider = new TeamChannelProvider();

                // Each call builds a new authenticator from the project's default source config
                // and authenticates it. The provider is initialized only after the authenticator
                // has been set.
                var auth = ProviderFacadesUtil.GetInitializedAuthenticator(c.Project.GetDefaultSourceAuthConfig(), c.Project.SourceType);
                auth.Authenticate();

                teamChannelsProvider.SetAuthenticator(auth);
                teamChannelsProvider.Initialize();
                // Get the channel in source
                var teamChannelsReader = teamChannelsProvider.Read(new ProviderQuery
                {
                    ParentID = Team.SourceInternalID,
                    PageSize = 500
                });

                // Takes the page data returned for the query, which asked for a page size of 500.
                var teamChannels = teamChannelsReader.GetPageData();

                var settings = Settings.MSTeamsToMSTeams;
                var teamChannelKindWorkLoadOption = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType.TeamChannel, settings);

                // Channel records are kept in a repository for each team, at the configured
                // relative path followed by the team's SourceEmailID. For example, a path P and an
                // ID E give "P/E".
                var teamChannelsResourceDbParam = new PrinoVex.Web.DataProvider.Model.Master.ResourceDBParam
                {
                    DBRelativePath = $"{teamChannelKindWorkLoadOption.ResourceSettings.DBRelativePath}/{Team.SourceEmailID}",
                    ResourceName = teamChannelKindWorkLoadOption.ResourceSettings.ResourceName,
                };

                var teamChannelsRepo = c.Repository.MasterRepo.GetResourceRepo<TeamChannel>(teamChannelsResourceDbParam);
                // Existing records are loaded so that values from earlier runs survive the rebuild
                // below.
                var channelList = teamChannelsRepo.GetAll();

                // Each fetched channel becomes a new TeamChannel. AllMembersAdded,
                // ResourceValidationStatus, DestinationInternalID and AccountInfoIDCSV come from
                // the stored record with the same SourceInternalID, and fall back to false, None
                // and empty strings for a channel seen for the first time. Each of these fields
                // scans channelList separately, so the work grows with fetched channels times
                // stored channels.
                var mapedTeamChannels = teamChannels.Select(channel => new TeamChannel
                {
                    AllMembersAdded = channelList.FirstOrDefault(e => e.SourceInternalID.Equals(channel.ItemID))?.AllMembersAdded ?? false,
                    ResourceValidationStatus = channelList.FirstOrDefault(e => e.SourceInternalID.Equals(channel.ItemID))?.ResourceValidationStatus ?? ResourceValidationStatus.None,
                    ProjectID = c.Project.ID,
                    WorkLoadOptions = new WorkLoadOptions()
                    {
                        Team = new WorkLoadOption()
                        {
                            DestinationPermission = Team.WorkLoadOptions.Team.DestinationPermission,
                            SourcePermission = Team.WorkLoadOptions.Team.SourcePermission,
                        }
                    },
                    Name = channel.ItemName,
                    IsPrivateChannel = channel.IsPrivateChannel,
                    WikiTabUrl = channel.WikiTabUrl,
                    FilesTabUrl = channel.FilesTabUrl,
                    SourceEmail = Team.SourceEmailID,
                    DestinationEmail = Team.DestinationEmailID,
                    TeamSourceInternalId = Team.SourceInternalID,
                    TeamDestinationInternalId = Team.DestinationInternalID,
                    SourceInternalID = channel.ItemID,
                    DestinationInternalID = channelList.FirstOrDefault(e => e.SourceInternalID.Equals(channel.ItemID))?.DestinationInternalID ?? string.Empty,
                    AccountInfoIDCSV = channelList.FirstOrDefault(e => e.SourceInternalID.Equals(channel.ItemID))?.AccountInfoIDCSV ?? string.Empty
                }).ToList();

                ((IBaseRepository<TeamChannel>)teamChannelsRepo).Update(mapedTeamChannels);
            }

            // Should be after above code
            Team.ResourceValidationStatus = ResourceUtil.GetResourceValidStatus(Constants.TeamWorkLoadOptions, c.Project.WorkLoadOptions, Team.WorkLoadOptions);

            // Adding to the shared pending list and incrementing CompletedWork happen together
            // under the job lock, so other calls that lock the same job see both changes or
            // neither.
            lock (c.StandardJob)
            {
                c.ToUpdadateResourceItems.Add(Team);
                //Update the work done
                c.StandardJob.CompletedWork++;
            }

            // The list is saved when LastUpdatedOn and now are more than ten seconds apart, in
            // either direction because of Math.Abs. For example, a last save 11 seconds ago passes
            // the test and one 10 seconds ago does not. The test is made before the lock is taken.
            if (Math.Abs((c.StandardJob.LastUpdatedOn - DateTime.Now).TotalSeconds) > 10)
            {
                // Inside the lock, the whole pending list is written to the team repository,
                // including resources queued by other calls. The job's timestamp and progress are
                // then saved.
                lock (c.StandardJob)
                {
                    ((IBaseRepository<Team>)c.Repository.MasterRepo.TeamRepo).Update(c.ToUpdadateResourceItems);
                    // The list is cleared after the write, so each queued item is written by one
                    // save only. Resources added later wait for a later call that passes the time
                    // test.
                    c.ToUpdadateResourceItems.Clear();
                    // Resetting the timestamp before the job is saved starts the next ten-second
                    // window and stores it with the job.
                    c.StandardJob.LastUpdatedOn = DateTime.Now;
                    ((IBaseRepository<StandardJob>)c.Repository.MasterRepo.StandardJobRepo).Update(c.StandardJob);
                }

            }
        }

        /// <summary>
        /// Matches the site by its ID against source and destination items, keeps its IDs and names
        /// in step, refreshes its list and library records when the source may be read, then queues
        /// it for the same batched save as the team validator. On entry, Site.Name is compared with
        /// the items' SiteId. It is replaced by the source item's name only after every lookup has
        /// run.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateSiteResource(ResourceValidateContext<Site, SiteItem> c)
        {
            var Site = c.Resource;
            // The source match compares SiteId, not ItemName, with the site's Name, ignoring case.
            var sourceSite = c.SourceResourceItems.FirstOrDefault(e => e.SiteId.Equals(Site.Name, StringComparison.InvariantCultureIgnoreCase));
            PermissionUtil.SyncResourceWorkLoadOptionsWithProjectOptions(Site, c.Project, true, true);

            if (sourceSite != null)
            {
                Site.SourceInternalID = sourceSite.ItemID;

                PermissionUtil.SyncResourceExecutionOptionPermissions(Site, true, true);
            }
            else
            {
                PermissionUtil.SyncResourceExecutionOptionPermissions(Site, true, false);
            }

            // This destination match is by ItemName, and it alone decides the destination
            // permission sync below.
            var destSite = c.DestinationResourceItems.FirstOrDefault(e => e.ItemName.Equals(Site.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destSite != null)
            {
                Site.DestinationInternalID = destSite.ItemID;

                PermissionUtil.SyncResourceExecutionOptionPermissions(Site, false, true);
            }
            else
            {
                PermissionUtil.SyncResourceExecutionOptionPermissions(Site, false, false);
            }

            // A second destination match, by SiteId, overrides the DestinationInternalID from the
            // name match and sets DestinationEmailID. It leaves the permissions already synced
            // unchanged.
            var destSiteSitesAll = c.DestinationResourceItems.FirstOrDefault(e => e.SiteId.Equals(Site.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destSiteSitesAll != null)
            {
                Site.DestinationInternalID = destSiteSitesAll.ItemID;
                Site.DestinationEmailID = destSiteSitesAll.SiteId;
            }

            // This uses the same predicate as sourceSite, so it finds the same item; here it also
            // copies SiteId into SourceEmailID and the item's name into Name. Because the rename
            // comes last, every lookup above compared against the original value.
            var sourceSiteSitesAll = c.SourceResourceItems.FirstOrDefault(e => e.SiteId.Equals(Site.Name, StringComparison.InvariantCultureIgnoreCase));
            if (sourceSiteSitesAll != null)
            {
                Site.SourceInternalID = sourceSiteSitesAll.ItemID;

                Site.SourceEmailID = sourceSiteSitesAll.SiteId;
                Site.Name = sourceSiteSitesAll.ItemName;

            }

            // List and library records are refreshed only when the site may be read at the source.
            // One authenticated provider serves both workload types.
            if (Site.WorkLoadOptions.Site.SourcePermission.Value)
            {
                var auth = ProviderFacadesUtil.GetInitializedAuthenticator(c.Project.GetDefaultSourceAuthConfig(), c.Project.SourceType);
                auth.Authenticate();

                var siteListProvider = new SiteListItemProvider();
                siteListProvider.SetAuthenticator(auth);
                siteListProvider.Initialize();

                // Generic lists are read first, then document libraries. Each type takes its own
                // query filter and repository path from the site settings.
                var workLoadOptions = new List<WorkLoadType>
                {
                    WorkLoadType.SiteGenericList,
                    WorkLoadType.SiteDocumentLibrary,
                };

                foreach (var w in workLoadOptions)
                {
                    var destinationKindWorkLoadOption = HandlerHelper.GetModuleWorkLoadOptions(w, Settings.MSSitesToMSSites);

                    // Both types are read from the source even when a type is not marked for
                    // execution. The MarkedForExecution checks come later, in the switch.
                    var siteListReader = siteListProvider.Read(new ProviderQuery
                    {
                        ParentID = Site.SourceInternalID,
                        PageSize = 500,
                        Filter = destinationKindWorkLoadOption.QueryFilter
                    });

                    var GenericListItems = siteListReader.GetPageData();

                    // Records are kept for each site at the type's relative path followed by
                    // SourceEmailID, which the SiteId match above set.
                    var dbParam = new PrinoVex.Web.DataProvider.Model.Master.ResourceDBParam
                    {
                        DBRelativePath = $"{destinationKindWorkLoadOption.ResourceSettings.DBRelativePath}/{Site.SourceEmailID}",
                        ResourceName = destinationKindWorkLoadOption.ResourceSettings.ResourceName
                    };

                    switch (w)
                    {
                        case WorkLoadType.SiteDocumentLibrary:
                            // A library type that is not marked for execution is neither loaded
                            // from nor written to its repository.
                            if (Site.WorkLoadOptions.SiteDocumentLibrary.MarkedForExecution)
                            {
                                var plListRepo = c.Repository.MasterRepo.GetResourceRepo<SiteDocumentLibrary>(dbParam);

                                var SiteAllDocList = plListRepo.GetAll();
                                // Each fetched library becomes a new record carrying both the
                                // site's and the library's permissions. DestinationInternalID and
                                // AccountInfoIDCSV come from the stored record with the same
                                // SourceInternalID, or are empty when there is none.
                                var siteLibItems = GenericListItems.Select(sl => new SiteDocumentLibrary
                                {
                                    WorkLoadOptions = new WorkLoadOptions()
                                    {
                                        Site = new WorkLoadOption()
                                        {
                                            DestinationPermission = Site.WorkLoadOptions.Site.DestinationPermission,
                                            SourcePermission = Site.WorkLoadOptions.Site.SourcePermission,
                                        },

                                        SiteDocumentLibrary = new WorkLoadOption()
                                        {
                                            DestinationPermission = Site.WorkLoadOptions.SiteDocumentLibrary.DestinationPermission,
                                            SourcePermission = Site.WorkLoadOptions.SiteDocumentLibrary.SourcePermission,
                                        },
                                    },
                                    Name = sl.ItemName,
                                    ProjectID = c.Project.ID,
                                    SourceInternalID = sl.ItemID,

                                    DestinationInternalID = SiteAllDocList.FirstOrDefault(e => e.SourceInternalID.Equals(sl.ItemID))?.DestinationInternalID ?? string.Empty,
                                    AccountInfoIDCSV = SiteAllDocList.FirstOrDefault(e => e.SourceInternalID.Equals(sl.ItemID))?.AccountInfoIDCSV ?? string.Empty,
                                }).ToList();

                                plListRepo.Update(siteLibItems);
                            }
                            break;

                        case WorkLoadType.SiteGenericList:
                            // A generic-list type that is not marked for execution is skipped the
                            // same way as libraries.
                            if (Site.WorkLoadOptions.SiteGenericList.MarkedForExecution)
                            {
                                var glListRepo = c.Repository.MasterRepo.GetResourceRepo<SiteGenericList>(dbParam);

                                var SiteAllLibList = glListRepo.GetAll();

                                // The mapping is the same as for libraries, with the
                                // SiteGenericList permissions in place of the library permissions.
                                var siteGenericListItems = GenericListItems.Select(gl => new SiteGenericList
                                {


                                    WorkLoadOptions = new WorkLoadOptions()
                                    {
                                        Site = new WorkLoadOption()
                                        {
                                            DestinationPermission = Site.WorkLoadOptions.Site.DestinationPermission,
                                            SourcePermission = Site.WorkLoadOptions.Site.SourcePermission,
                                        },

                                        SiteGenericList = new WorkLoadOption()
                                        {
                                            DestinationPermission = Site.WorkLoadOptions.SiteGenericList.DestinationPermission,
                                            SourcePermission = Site.WorkLoadOptions.SiteGenericList.SourcePermission,
                                        },
                                    },

                                    Name = gl.ItemName,
                                    ProjectID = c.Project.ID,
                                    SourceInternalID = gl.ItemID,

                                    DestinationInternalID = SiteAllLibList.FirstOrDefault(e => e.SourceInternalID.Equals(gl.ItemID))?.DestinationInternalID ?? string.Empty,
                                    AccountInfoIDCSV = SiteAllLibList.FirstOrDefault(e => e.SourceInternalID.Equals(gl.ItemID))?.AccountInfoIDCSV ?? string.Empty,
                                }).ToList();

                                glListRepo.Update(siteGenericListItems);
                            }
                            break;
                    }

                }

            }

            // Should be after above code
            Site.ResourceValidationStatus = ResourceUtil.GetResourceValidStatus(Constants.SiteWorkLoadOptions, c.Project.WorkLoadOptions, Site.WorkLoadOptions);

            // The site is queued the same way as a team: the pending list and CompletedWork change
            // together under the job lock.
            lock (c.StandardJob)
            {
                c.ToUpdadateResourceItems.Add(Site);
                //Update the work done
                c.StandardJob.CompletedWork++;
            }

            // This is the same ten-second save, here writing the pending list to the site
            // repository.
            if (Math.Abs((c.StandardJob.LastUpdatedOn - DateTime.Now).TotalSeconds) > 10)
            {
                lock (c.StandardJob)
                {
                    ((IBaseRepository<Site>)c.Repository.MasterRepo.SiteRepo).Update(c.ToUpdadateResourceItems);
                    c.ToUpdadateResourceItems.Clear();
                    c.StandardJob.LastUpdatedOn = DateTime.Now;
                    ((IBaseRepository<StandardJob>)c.Repository.MasterRepo.StandardJobRepo).Update(c.StandardJob);
                }

            }
        }

        /// <summary>
        /// Matches the group by name to source and destination items and syncs its permissions.
        /// Unlike teams and sites, a group has no child records to refresh before it is queued for
        /// the batched save.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateGroupResource(ResourceValidateContext<Group, GroupItem> c)
        {
            var Group = c.Resource;
            // Case is ignored when matching by name. The group's Name is not replaced by the
            // source spelling, so the destination lookup uses the stored name.
            var sourceGroup = c.SourceResourceItems.FirstOrDefault(e => e.ItemName.Equals(Group.Name, StringComparison.InvariantCultureIgnoreCase));
            PermissionUtil.SyncResourceWorkLoadOptionsWithProjectOptions(Group, c.Project, true, true);

            if (sourceGroup != null)
            {
                Group.SourceInternalID = sourceGroup.ItemID;
                // IsTeam is taken from the source item only when there is a match; otherwise the
                // stored value stays.
                Group.IsTeam = sourceGroup.IsTeamGroup;
                PermissionUtil.SyncResourceExecutionOptionPermissions(Group, true, true);
            }
            else
            {
                PermissionUtil.SyncResourceExecutionOptionPermissions(Group, true, false);
            }

            var destGroup = c.DestinationResourceItems.FirstOrDefault(e => e.ItemName.Equals(Group.Name, StringComparison.InvariantCultureIgnoreCase));
            if (destGroup != null)
            {
                Group.DestinationInternalID = destGroup.ItemID;

                // A group already marked Provision keeps that status when the destination has it;
                // any other status becomes AlreadyExsist.
                if (Group.ResourceStatus != ResourceStatus.Provision)
                {
                    Group.ResourceStatus = ResourceStatus.AlreadyExsist;
                }

                PermissionUtil.SyncResourceExecutionOptionPermissions(Group, false, true);
            }
            else
            {
                // Unlike a team, a group missing from the destination has its status reset to
                // None, even when it was Provision.
                Group.ResourceStatus = ResourceStatus.None;
                PermissionUtil.SyncResourceExecutionOptionPermissions(Group, false, false);
            }

            // Should be after above code
            Group.ResourceValidationStatus = ResourceUtil.GetResourceValidStatus(Constants.GroupWorkLoadOptions, c.Project.WorkLoadOptions, Group.WorkLoadOptions);

            // The pending list and CompletedWork are updated together under the job lock, as in
            // the other validators.
            lock (c.StandardJob)
            {
                c.ToUpdadateResourceItems.Add(Group);
                //Update the work done
                c.StandardJob.CompletedWork++;
            }

            // This is the same ten-second save, here writing the pending list to the group
            // repository.
            if (Math.Abs((c.StandardJob.LastUpdatedOn - DateTime.Now).TotalSeconds) > 10)
            {
                lock (c.StandardJob)
                {
                    ((IBaseRepository<Group>)c.Repository.MasterRepo.GroupRepo).Update(c.ToUpdadateResourceItems);
                    c.ToUpdadateResourceItems.Clear();
                    c.StandardJob.LastUpdatedOn = DateTime.Now;
                    ((IBaseRepository<StandardJob>)c.Repository.MasterRepo.StandardJobRepo).Update(c.StandardJob);
                }

            }
        }
    }
}
