/*
 * Runs several standard-job tasks for a background execution service. Two importers read a job's
 * uploaded CSV through a shared file helper. They upsert Site or Team records matched
 * case-insensitively, write them in batches of 100 and save job progress about every ten seconds.
 * A report generator reads selected ids from the job's JSON configuration, writes a workload CSV
 * for the command's resource type and stores the file path back into that configuration. A generic
 * validator pages through resources marked for execution and feeds each one to a producer-consumer
 * pool; the user consumer collects results in a list shared through the job, and the validator
 * flushes what is left once all consumers have finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ExecutionService.Services;
using PrinoVex.Web.ExecutionService.Utility;
using PrinoVex.Web.ProviderFacade;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : Microsoft.Extensions.Hosting.BackgroundService
    {
        /// <summary>
        /// Imports site mappings from the job's CSV: column 0 source URL (match key), column 1
        /// destination URL, column 2 the marked-for-execution flag; columnCount is the required column count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImportSites(HandlerCommandParams c, IRepository repository, StandardJob job, int columnCount)
        {
            var repo = repository.MasterRepo.SiteRepo;
            using (var reader = OpenStandardJobFile(job.Name))
            {
                var row = string.Empty;
                var toUpdateList = new List<Site>();
                // Discards the header row. On an empty file this returns null and the loop below
                // never runs.
                reader.ReadLine();
                int doneCount = 0;
                while ((row = reader.ReadLine()) != null)
                {
                    var fields = row.Split(',');
                    ++doneCount;
                    // columnCount is the exact column count; a row with fewer or extra commas is logged and
                    // skipped but still counted in doneCount and progress. Quoted fields
                    // containing commas are split too.
                    if (fields.Length != columnCount)
                    {
                        _logger.LogError(String.Format("Unable to process line {0} as all required entries are not present", doneCount + 1));
                        continue;
                    }

                    var site = repo.Get(x => x.SourceUrl.ToLower() == fields[0].Trim().ToLower());
                    if (site == null)
                    {
                        site = new Site();
                    }

                    site.ProjectID = c.Project.ID;
                    site.SourceUrl = fields[0].Trim();
                    site.DestinationUrl = fields[1].Trim();
                    // bool.Parse accepts "true" or "false" in any case. Any other text, such as
                    // "1" or "yes", throws a FormatException, which is not caught here; the import
                    // stops and the pending batch is not written.
                    site.MarkedForExecution = bool.Parse(fields[2]);
                    // An empty email address is stored as null. A non-empty value is left as the
                    // record already had it.
                    if (site.SourceEmailID == "")
                    {
                        site.SourceEmailID = null;
                    }

                    // If the same source URL already sits in the pending batch, the earlier entry
                    // is dropped, so the later row wins. This only covers the current batch; rows
                    // already flushed are found through the lookup above.
                    var indx = toUpdateList.FindIndex(x => x.SourceUrl.Equals(fields[0].Trim(), StringComparison.CurrentCultureIgnoreCase));
                    if (indx > -1)
                    {
                        toUpdateList.RemoveAt(indx);
                    }
                    toUpdateList.Add(site);
                    // A removal followed by an add leaves the count unchanged. The batch is
                    // therefore written and cleared exactly when it reaches 100 entries, for
                    // example after the 100th distinct URL.
                    if (toUpdateList != null && toUpdateList.Count % 100 == 0)
                    {
                        repo.Update(toUpdateList);
                        toUpdateList.Clear();
                    }

                    // LastUpdatedOn lies in the past, so the difference is negative and Math.Abs
                    // turns it into elapsed seconds. TotalWork is set equal to CompletedWork
                    // because the number of rows is not known until the file ends.
                    var timeElapsedFromLastUpdate = job.LastUpdatedOn - DateTime.Now;
                    if (Math.Abs(timeElapsedFromLastUpdate.TotalSeconds) > 10)
                    {
                        job.TotalWork = job.CompletedWork = doneCount;
                        job.LastUpdatedOn = DateTime.Now;
                        repository.MasterRepo.StandardJobRepo.Update(job);
                    }
                }

                // Writes the last partial batch and a final progress save. Both are skipped when
                // the pending list is empty, for example after exactly 200 valid rows or when
                // every row was rejected.
                if (toUpdateList?.Count > 0)
                {
                    job.TotalWork = job.CompletedWork = doneCount;
                    job.LastUpdatedOn = DateTime.Now;
                    repository.MasterRepo.StandardJobRepo.Update(job);
                    repo.Update(toUpdateList);
                }
            }
        }
        /// <summary>
        /// Imports team mappings from the job's CSV: column 0 is the source email, column 1 the
        /// destination name; columnCount is the required column count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImportTeams(HandlerCommandParams c, IRepository repository, StandardJob job, int columnCount)
        {
            var repo = repository.MasterRepo.TeamRepo;
            using (var reader = OpenStandardJobFile(job.Name))
            {
                var row = string.Empty;
                var toUpdateList = new List<Team>();
                // Skips the header row, the same as in ImportSites.
                reader.ReadLine();
                int doneCount = 0;
                while ((row = reader.ReadLine()) != null)
                {
                    var fields = row.Split(',');
                    ++doneCount;
                    if (fields.Length != columnCount)
                    {
                        // Reports the file line number, which is doneCount plus one for the
                        // header.
                        _logger.LogError(String.Format("Unable to process line {0} as all required entries are not present", doneCount + 1));
                        continue;
                    }

                    // Teams are matched on SourceEmailID case-insensitively; same last-row-wins and
                    // 100-item batching rules as ImportSites.
                    var resource = repo.Get(x => x.SourceEmailID.ToLower() == fields[0].Trim().ToLower());

                    if (resource == null)
                    {
                        resource = new Team();
                    }

                    resource.ProjectID = c.Project.ID;
                    // The trimmed email is both the stored key and the value matched against the
                    // pending batch below.
                    resource.SourceEmailID = fields[0].Trim();
                    resource.DestinationName = fields[1].Trim();
                    var indx = toUpdateList.FindIndex(x => x.SourceEmailID.Equals(fields[0].Trim(), StringComparison.CurrentCultureIgnoreCase));
                    if (indx > -1)
                    {
                        toUpdateList.RemoveAt(indx);
                    }

                    toUpdateList.Add(resource);
                    if (toUpdateList != null && toUpdateList.Count % 100 == 0)
                    {
                        repo.Update(toUpdateList);
                        toUpdateList.Clear();
                    }

                    // Uses the same ten-second progress rule as ImportSites.
                    var timeElapsedFromLastUpdate = job.LastUpdatedOn - DateTime.Now;
                    if (Math.Abs(timeElapsedFromLastUpdate.TotalSeconds) > 10)
                    {
                        job.TotalWork = job.CompletedWork = doneCount;
                        job.LastUpdatedOn = DateTime.Now;
                        repository.MasterRepo.StandardJobRepo.Update(job);
                    }
                }

                // Writes the remainder; an empty list skips both the final progress save and the
                // flush.
                if (toUpdateList?.Count > 0)
                {
                    job.TotalWork = job.CompletedWork = doneCount;
                    job.LastUpdatedOn = DateTime.Now;
                    repository.MasterRepo.StandardJobRepo.Update(job);
                    repo.Update(toUpdateList);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private StreamReader OpenStandardJobFile(DataProvider.Model.StandardJobName jobName)
        {
            // File name comes from the job name enum, e.g. a job named ImportResourceMappings
            // reads "<AppData>/CSVImports/ImportResourceMappings.csv", where the CSV import of
            // StandardJobsController writes it. Read as UTF-8, which holds ASCII as it is.
            var path = Path.Combine(Common.Helper.GetAppDataFolderPath(), "CSVImports", jobName.ToString() + ".csv");
            // File.OpenRead throws if the file is missing, and the exception leaves the import.
            // The caller owns the reader, and disposing the StreamReader also closes this
            // FileStream.
            var fs = File.OpenRead(path);
            return new StreamReader(fs, System.Text.Encoding.UTF8);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateWorkloadReport(HandlerCommandParams c, IRepository repository, StandardJob job)
        {
            // With an empty configuration nothing is generated and the job is not updated.
            if (!string.IsNullOrEmpty(job.JobConfiguration))
            {
                // The configuration must be a JSON object with an "ids" array. If "ids" is
                // missing, config.ids is null and the dynamic ToObject call throws a runtime
                // binder exception.
                dynamic config = JObject.Parse(job.JobConfiguration);
                List<long> ids = config.ids.ToObject<List<long>>();
                if (ids == null || ids.Count == 0)
                {
                    _logger.LogError("Nothing is selected to execute");
                    return;
                }

                // Total work is the number of selected ids and is saved before generation starts.
                // The job object is also passed to the CSV writer below.
                job.TotalWork = ids.Count;
                repository.MasterRepo.StandardJobRepo.Update(job);
                // A scope is created so the ICSVService is resolved for this report and disposed
                // once it is done.
                using (var scope = this.Services.CreateScope())
                {
                    ICSVService csvService = scope.ServiceProvider.GetRequiredService<ICSVService>();
                    string reportName = ProjectUtil.GetReportName(c.Project);
                    // InvariantCulture keeps the month as a three-letter English abbreviation, for
                    // example "_Mar_05_" followed by the four-digit year and ".csv". Two runs for
                    // the same project on the same day produce the same path.
                    string suffix = "_" + DateTime.Now.ToString("MMM_dd_yyyy", System.Globalization.CultureInfo.InvariantCulture) + ".csv";
                    var name = reportName + suffix;
                    // Only colons are replaced, since Windows file names cannot contain them.
                    // Other characters in the report name pass through unchanged.
                    name = name.Replace(':', '_');

                    var path = Path.Combine(Helper.GetAppDataFolderPath(), name);

                    // A resource name with no case here writes no file, yet reportPath is still
                    // set and saved below.
                    switch (c.ResourceName)
                    {
                        case ResourceName.User:
                            CSVUtil.GenerateResourceWorkLoadDetailedCSV<PrinoVex.Web.DataProvider.Model.Master.User>(path, c.Project, ids, repository, csvService, job);
                            break;
                        case ResourceName.Site:
                            CSVUtil.GenerateResourceWorkLoadDetailedCSV<PrinoVex.Web.DataProvider.Model.Master.Site>(path, c.Project, ids, repository, csvService, job);
                            break;
                        case ResourceName.Team:
                            CSVUtil.GenerateResourceWorkLoadDetailedCSV<PrinoVex.Web.DataProvider.Model.Master.Team>(path, c.Project, ids, repository, csvService, job);
                            break;
                        case ResourceName.Group:
                            CSVUtil.GenerateResourceWorkLoadDetailedCSV<PrinoVex.Web.DataProvider.Model.Master.Group>(path, c.Project, ids, repository, csvService, job);
                            break;
                    }
                    // Adds reportPath to the parsed object, so the saved configuration keeps the
                    // ids and also carries the path.
                    config.reportPath = path;
                    job.JobConfiguration = config.ToString();

                    repository.MasterRepo.StandardJobRepo.Update(job);
                }
            }

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateMarkedResources<TResource, TItem>(HandlerCommandParams c, IRepository repository, StandardJob job, bool fetchProviderResources, int consumerCount, ProducerConsumer<ResourceValidateContext<TResource, TItem>>.ConsumerFunction consumerFunction) where TResource : Resource where TItem : ProviderItem
        {
            bool isTargetPresent = false;
            PagedList<TResource> list = null;
            // Reads pages of 50 items; PageNumber advances once per loop pass.
            var param = new PagingParams { PageNumber = 1, PageSize = 50 };
            // Empty or "{}" configuration means no filtering; any other text must deserialize as
            // FilterParams.
            var sourceUserFilter = (string.IsNullOrEmpty(job.JobConfiguration) || job.JobConfiguration == "{}") ? new FilterParams() : JsonConvert.DeserializeObject<FilterParams>(job.JobConfiguration);
            var sourceFacade = ProviderFacadesUtil.GetInitializedProviderFacade(c.Project.GetDefaultSourceAuthConfig(), c.Project.SourceType);
            var destFacade = ProviderFacadesUtil.GetInitializedProviderFacade(c.Project.GetDefaultDestinationAuthConfig(), c.Project.DestinationType);
            // Only these project modes compare against a target, which has its own addresses; in
            // the other modes a resource's destination address is its source address.
            if (c.Project.ProjectMode == DataProvider.Model.ProjectMode.Migration || c.Project.ProjectMode == DataProvider.Model.ProjectMode.ScanOnlyTargetComparison || c.Project.ProjectMode == DataProvider.Model.ProjectMode.ExecutiveDashboard)
            {
                isTargetPresent = true;
            }
            Common.ResourceName resourceName = Common.Helper.GetResourNameEnum(typeof(TResource).FullName);
            // Consumers start before any item is added, so validation runs while later pages are
            // still being read.
            var producerConsumer = new ProducerConsumer<ResourceValidateContext<TResource, TItem>>($"CSV {resourceName}", consumerCount, consumerFunction);
            producerConsumer.StartConsumer();
            var ResourceParam = DataProviderHelper.PrepareResourceDBParam<TResource>();
            IResourceRepository<TResource> resourceRepository = repository.MasterRepo.GetResourceRepo<TResource>(ResourceParam);
            // Provider listings are fetched once, up front, and every context shares them; without
            // fetchProviderResources both lists are empty.
            List<TItem> sourceResources = fetchProviderResources ? ProviderFacadesUtil.GetResources<TItem>(sourceFacade, resourceName) : new List<TItem>();
            List<TItem> destResoruces = fetchProviderResources ? ProviderFacadesUtil.GetResources<TItem>(destFacade, resourceName) : new List<TItem>();
            // One list is handed to every context. Consumers add to it concurrently, so each
            // consumer must lock around its access, as ValidateUserResource does by locking the
            // job.
            var ToUpdadateResourceItems = new List<TResource>();
            do
            {
                list = resourceRepository.GetMarkedForExecution(c.Project.ID, param, sourceUserFilter);
                if (list == null || list.Items == null)
                {
                    // Leaving the loop still tells the consumers adding is complete, waits for
                    // them and flushes.
                    break;
                }

                // TotalWork is refreshed from each page's total, so it follows changes in the
                // marked set while paging.
                if (job.TotalWork != list.Pages.TotalItems)
                {
                    job.TotalWork = list.Pages.TotalItems;
                    repository.MasterRepo.StandardJobRepo.Update(job);
                }
                if (list.Items != null)
                {
                    foreach (var u in list.Items)
                    {
                        // The last argument is true when the project mode has no separate target.
                        var validateUser = new ResourceValidateContext<TResource, TItem>(u, c.Project, repository, job, !isTargetPresent);
                        validateUser.SourceFacade = sourceFacade;
                        validateUser.DestinationFacade = destFacade;
                        validateUser.SourceResourceItems = sourceResources;
                        validateUser.DestinationResourceItems = destResoruces;
                        validateUser.ToUpdadateResourceItems = ToUpdadateResourceItems;
                        producerConsumer.AddItem(validateUser);
                    }
                }
                param.PageNumber++;
            } while (list.Pages.HasNextPage);
            // Signals that no more items will come, then blocks until the queue is drained. Only
            // after that can the flush below run without consumers still adding to the shared
            // list.
            producerConsumer.AddingCompleted();
            producerConsumer.WaitToFinish();
            // Saves the CompletedWork that the consumers counted.
            repository.MasterRepo.StandardJobRepo.Update(job);
            if (ToUpdadateResourceItems.Count > 0)
            {
                // Writes the items the consumers added after their last timed flush.
                resourceRepository.Update(ToUpdadateResourceItems);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateUserResource(ResourceValidateContext<User, UserItem> c)
        {
            try
            {
                User user = c.Resource;
                ResourceUtil.ValidateUser(c, _logger);
                // For Office 365 live-mailbox sources, an internal id that is exactly "" is filled
                // from SourceInternalID; a null id is not. Only the first source auth config is
                // checked.
                if (c.Project.SourceType == ProviderType.Microsoft_Office365 && c.Project.SourceAuthConfigs[0].AuthConfig.IsLiveMailbox && user.UserInternalID == "")
                {
                    user.UserInternalID = user.SourceInternalID;
                }
                // Every consumer for this job locks the same StandardJob object, which guards the
                // shared list and the counter together.
                lock (c.StandardJob)
                {
                    c.ToUpdadateResourceItems.Add(user);
                    c.StandardJob.CompletedWork++;
                }
                // The ten-second check reads the timestamp outside the lock. The flush inside the
                // lock then writes the validated users of all consumers together.
                var timeElapsedFromLastUpdate = c.StandardJob.LastUpdatedOn - DateTime.Now;
                if (Math.Abs(timeElapsedFromLastUpdate.TotalSeconds) > 10)
                {
                    lock (c.StandardJob)
                    {
                        // Writes through UserRepo directly, so this consumer fits
                        // ValidateMarkedResources only when the resource type is User.
                        c.Repository.MasterRepo.UserRepo.Update(c.ToUpdadateResourceItems);
                        c.ToUpdadateResourceItems.Clear();
                        c.StandardJob.LastUpdatedOn = DateTime.Now;
                        c.Repository.MasterRepo.StandardJobRepo.Update(c.StandardJob);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, from validation or from a repository write, is logged and
                // swallowed, and the consumer moves on. A failure before the increment leaves that
                // user uncounted in CompletedWork.
                _logger.LogError("Exception is: " + ex);
            }
        }
    }

}
