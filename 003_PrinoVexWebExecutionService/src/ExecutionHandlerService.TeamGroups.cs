/*
 * Marks selected teams and their groups as finished migrating, and holds related helpers for team
 * and group records in the execution background service. A standard job's JSON configuration lists
 * team IDs. Each listed team is asked through a destination provider facade to complete migration
 * mode. Teams that report success, and groups matched to them by source email, are marked as
 * completed. Other helpers copy a created team's destination identity onto its group, read a
 * cached object by credential string, and build a name from the project and job.
 */
using Microsoft.Extensions.Hosting;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Repositories;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using PrinoVex.Web.ProviderFacade;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Timers;
using Microsoft.AspNetCore.Mvc;
using Quartz;
using Quartz.Impl;

namespace PrinoVex.Web.ExecutionService
{
	using System.Security;

	public partial class ExecutionHandlerService : BackgroundService
	{

		/// <summary>
		/// Runs once before any instance is created, so _SyncRoot is already set when instance code
		/// runs.
		/// </summary>
		static ExecutionHandlerService()
		{
			_SyncRoot = new object();
		}

		private void MarkForExecutionGroups(HandlerCommandParams commandParameters, IRepository repository, StandardJob sj)
		{
			List<long> resourceIds = new List<long>();
			// With no configuration the ID list stays empty, so the team search matches nothing
			// and no team is processed.
			if (!string.IsNullOrEmpty(sj.JobConfiguration)) {
				var jsonObject = JObject.Parse(sj.JobConfiguration);
				resourceIds = jsonObject["SelectedResources"].ToObject<List<long>>();
			}
			var facade = ProviderFacadesUtil.GetInitializedProviderFacade(commandParameters.Project.GetDefaultDestinationAuthConfig(), commandParameters.Project.DestinationType);
			
			var teamsList = repository.MasterRepo.TeamRepo.Search(p => resourceIds.Contains(p.ID)).ToList();
			foreach (var team in teamsList) {
				// A team whose call returns false keeps its status and flag, but is still written
				// back by the update below.
				var completeFlag = facade.CompleteMigrationMode(new TeamItem(team.DestinationEmailID, null) { ItemID = team.DestinationInternalID });
				if (completeFlag) {
					team.ResourceStatus = ResourceStatus.MigrationCompleted;
					team.MarkedForExecution = false;
				}
			}
			repository.MasterRepo.TeamRepo.Update(teamsList);
			// Filters on status alone, so teams that were already MigrationCompleted before this
			// run also mark their groups.
			var completedTeams = teamsList.Where(x => x.ResourceStatus == ResourceStatus.MigrationCompleted).Select(x => x.SourceEmailID).ToList();
			var groupList =
				repository.MasterRepo.GroupRepo.Search(p => completedTeams.Contains(p.SourceEmailID)).ToList();
			groupList.ForEach(group => group.TeamStatus = TeamStatus.MigrationCompleted);
			repository.MasterRepo.GroupRepo.Update(groupList);
		}

		private object ConnectAAD(string credentialString)
		{
			object publicClientApplication = null;
			// An empty cache and a missing key both give null; this method never creates or stores
			// an instance.
			if (_instancesClassHolder.Count > 0) {
				if (_instancesClassHolder.ContainsKey(credentialString)) {
					publicClientApplication = _instancesClassHolder[credentialString];
				}
				else {
					publicClientApplication = null;
				}
			}
			return publicClientApplication;
		}

		private void CreateGroupAfterTeamCreation(Team DestinationTeam, IRepository repository)
		{
			var groupRepo = repository.MasterRepo.GroupRepo;
			Group Group = groupRepo.Get(p => p.SourceEmailID == DestinationTeam.SourceEmailID);
			// With no group sharing the team's source email, nothing is written.
			if (Group != null) {
				Group.DestinationEmailID = DestinationTeam.DestinationEmailID;
				Group.DestinationInternalID = DestinationTeam.DestinationInternalID;
				Group.ResourceStatus = ResourceStatus.Updated;
				Group.TeamStatus = TeamStatus.InMigration;
				groupRepo.Update(Group);
			}
		}

		private static string UserNameBuilderForJob(HandlerCommandParams c)
		{
			// For example, project "Alpha" and job name "Nightly" give "Alpha-Nightly".
			return c.Project.Name + '-' + c.StandardJobName.ToString();
		}
	}
}
