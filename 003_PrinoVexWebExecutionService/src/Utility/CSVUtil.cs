/*
 * Builds CSV reports from stored resource data: a paged summary of resources with their latest job
 * and per-workload counts, a resource list with optional selection flags, and a zip archive
 * holding one detailed CSV per resource and workload. Each report writes a header row and then
 * data rows through the shared ICSVService, and takes the finished content back with
 * GetStreamAndClose. Rows are built by GetCSVRow and sizes are formatted by ConvertSizeToUnits.
 * The zip builder recurses into nested child resources such as team channels, document libraries
 * and generic lists. Each top-level resource it handles advances the progress counter on the
 * StandardJob.
 */
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource.Views;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ExecutionService.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using static PrinoVex.Web.Common.Extensions;
using static PrinoVex.Web.Common.Helper;

namespace PrinoVex.Web.ExecutionService.Utility
{
    /// <summary>
    /// Utility class for general CVS operations
    /// </summary>
    public static class CSVUtil
    {
        /// <summary>Generates the CSV Row</summary>
        /// <param name="columns">The columns to be included in CSV</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCSVRow(string[] columns)
        {
            // Joins the values with plain commas and adds no quoting or escaping, so any comma
            // inside a value shifts the following columns. A null element becomes an empty cell,
            // and an empty array gives an empty string.
            return string.Join(",", columns);
        }

        /// <summary>Convert Size in units</summary>
        /// <param name="sizeInBytes">Size to be converted</param>
        /// <returns>Converted unit</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertSizeToUnits(long sizeInBytes)
        {
            string[] sizes = null;
            float sizeData = sizeInBytes;
            // Starts at -1 so that the first division in the loop below moves it to index 0, which
            // is "KB".
            int order = -1;
            try
            {
                int factor = 1024; //bytes
                // Values below 1024 in absolute size, including negative ones, are returned
                // unscaled. For example, 1023 gives "1023 Bytes".
                if (Math.Abs(sizeInBytes) < factor)
                    return sizeInBytes.ToString() + " Bytes";
                sizes = new[] { "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
                // Divides by 1024 until the value drops below 1024 or the last unit is reached.
                // For example, 1536 becomes 1.5 with order 0, giving "1.50 KB", and 5,242,880
                // becomes 5 with order 1, giving "5.00 MB".
                do
                {
                    sizeData /= factor;
                    order++;

                } while (Math.Abs(sizeData) >= factor && order < sizes.Length - 1);
            }
            catch
            {
                // If anything in the conversion throws, the result falls back to this fixed text
                // instead of propagating the exception.
                return "0 KB";
            }
            // "N2" always prints two decimals and formats the number using the current culture.
            return sizeData.ToString("N2") + " " + sizes[order];
        }

        /// <summary>Genarates Summary CSV Report</summary>
        /// <typeparam name="TResource">Type of Resource</typeparam>
        /// <typeparam name="TResourceJob">Type of Resource Job</typeparam>
        /// <returns>MemoryStream</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MemoryStream GenerateUserSummaryCSV<TResource, TResourceJob>(Project Project, IRepository repository, ICSVService csvService, FilterParams filterParams)
            where TResource : Resource
            where TResourceJob : ResourceJob
        {
            var ResourceDBParam = DataProviderHelper.PrepareResourceDBParam<TResource>();
            // Only ProjectSettings is used here. It supplies the module's workload order and
            // options.
            HandlerHelper.GetProviderConverterAndModuleSettings(Project.SourceType, Project.DestinationType, ResourceDBParam, out IProviderItemConveter Converter, out ModuleSettings ProjectSettings);

            // Three project modes count as migration, and in all of them the destination email
            // column is left out for non-SPO resources.
            bool IsMigration = Project.ProjectMode == ProjectMode.Migration || Project.ProjectMode == ProjectMode.TenantMigration || Project.ProjectMode == ProjectMode.MigrationWithoutPermission;

            List<WorkLoadType> WorkLoads = new();
            List<string> HeaderItems = new();
            List<string> CSVItems = new();

            // Collects, in the module's workload order, each workload that the project marked for
            // execution and the module reports as applicable. Each one adds three columns to the
            // header and to every row.
            foreach (var moduleWorkLoadType in ProjectSettings.WorkLoadOrder)
            {
                var workLoadType = HandlerHelper.GetWorkLoadType(moduleWorkLoadType);
                var moduleWorkLoadOptions = HandlerHelper.GetModuleWorkLoadOptions(workLoadType, ProjectSettings);
                var projectWorkLoadOptions = HandlerHelper.GetProjectModuleWorkLoadOptions(workLoadType, Project);

                if (projectWorkLoadOptions.MarkedForExecution && moduleWorkLoadOptions.IsApplicable)
                {
                    WorkLoads.Add(workLoadType);
                }
            }

            // Looks up a property on the project's WorkLoadOptions named after the resource type
            // plus "WorkLoad". If no such property exists, config is null and the resource-status
            // column is left out.
            var config = (WorkLoadOption)Project.WorkLoadOptions.GetType().GetProperty(typeof(TResource).Name + "WorkLoad")?.GetValue(Project.WorkLoadOptions, null);
            bool IsStatusNeeded = config?.MarkedForExecution ?? false;

            // The header columns added here and below must follow the same order as the row cells
            // built in the page loop. Otherwise values land under the wrong headings.
            if (ResourceDBParam.ResourceName == PrinoVex.Web.Common.Constants.Module.SPO)
            {
                HeaderItems.Add(nameof(Site.SourceUrl));
                HeaderItems.Add(nameof(Site.DestinationUrl));
                HeaderItems.Add("CreatedOn");
            }
            else
            {
                HeaderItems.Add(nameof(Resource.SourceEmailID));
                if (!IsMigration)
                {
                    HeaderItems.Add(nameof(Resource.DestinationEmailID));
                }
                HeaderItems.Add("CreatedOn");
            }

            if (IsStatusNeeded)
            {
                HeaderItems.Add(typeof(TResource).Name + "Status");
            }

            foreach (var workload in WorkLoads)
            {
                HeaderItems.Add(workload.ToString() + "Success");
                HeaderItems.Add(workload.ToString() + "Fail");
                HeaderItems.Add(workload.ToString() + "Status");
            }

            HeaderItems.Add("OverAllStatus");
            HeaderItems.Add("OverAllSize");
            HeaderItems.Add("StartedOn");
            HeaderItems.Add("CompletedOn");

            // Header
            string row = GetCSVRow(HeaderItems.ToArray());
            // The header is written before any data row, so it becomes the first line of the
            // stream returned at the end.
            csvService.WriteCSVRow(row);

            PagedList<TResource> Resources = null;

            // Resources are fetched 2000 at a time, starting from page 1.
            var PageParams = new PagingParams
            {
                PageNumber = 1,
                PageSize = 2000
            };

            // The loop keeps requesting pages until a call returns null or the page metadata
            // reports no next page. A page whose Items is null is skipped, but the loop still
            // moves on to the next page.
            do
            {
                Resources = repository.MasterRepo.GetResourceRepo<TResource>(ResourceDBParam).GetSummaryReport(Project.ID, PageParams, filterParams);

                if (Resources?.Items != null)
                {
                    foreach (var resource in Resources.Items)
                    {
                        // Picks the resource's job with the highest ProjectJobID, which is the
                        // last one after the ascending sort. A resource with no job at all
                        // produces no row.
                        var ResourceJob = repository.MasterRepo.GetResourceJobRepo<TResourceJob>(ResourceDBParam).Search(x => x.ResourceID == resource.ID).OrderBy(x => x.ProjectJobID).LastOrDefault();

                        if (ResourceJob != null)
                        {
                            long combineSize = 0;
                            // One list is reused for every row, so it is cleared before each
                            // resource's cells are added.
                            CSVItems.Clear();

                            if (ResourceDBParam.ResourceName == PrinoVex.Web.Common.Constants.Module.SPO)
                            {
                                // Convert.ChangeType only returns a Site if the resource already
                                // is one at runtime. The SPO branch relies on SPO resources being
                                // Site instances.
                                var site = (Site)Convert.ChangeType(resource, typeof(Site));
                                CSVItems.Add(site.SourceUrl);
                                CSVItems.Add(site.DestinationUrl);
                            }
                            else
                            {
                                CSVItems.Add(resource.SourceEmailID);
                                if (!IsMigration)
                                {
                                    CSVItems.Add(resource.DestinationEmailID);
                                }
                            }
                            CSVItems.Add(resource.ActivationState.GetEnumString());
                            if (IsStatusNeeded)
                            {
                                CSVItems.Add(resource.ResourceStatus.GetEnumString());
                            }

                            foreach (var workload in WorkLoads)
                            {
                                // Reads a field named exactly like the workload from the
                                // resource's Summary object. Each selected workload therefore
                                // needs a matching field on that type.
                                FieldInfo field = resource.Summary.GetType().GetField(workload.ToString());
                                object value = field.GetValue(resource.Summary);
                                // A workload without a summary gets three empty cells, so the
                                // row stays aligned with the header.
                                var summary = value as WorkLoadSummary;
                                if (value == null || summary != null)
                                {
                                    if (summary != null)
                                    {
                                        CSVItems.Add(summary.ProcessedCount.ToString());
                                        CSVItems.Add(summary.FailedCount.ToString());
                                        CSVItems.Add(summary.Status.ToString());
                                        // Sizes are summed across the selected workloads only, and
                                        // the total is formatted once in the OverAllSize column.
                                        combineSize += summary.TotalItemsProcessedSize;
                                    }
                                    else
                                    {
                                        CSVItems.Add("");
                                        CSVItems.Add("");
                                        CSVItems.Add("");
                                    }
                                }
                            }

                            CSVItems.Add(resource.OverallStatus.ToString());
                            CSVItems.Add(ConvertSizeToUnits(combineSize));
                            // These null checks always pass, because rows are only built when
                            // ResourceJob is not null.
                            CSVItems.Add(ResourceJob != null ? ResourceJob.ProcessStartedOn.ToString() : string.Empty);
                            CSVItems.Add(ResourceJob != null ? ResourceJob.ProcessCompletedOn.ToString() : string.Empty);

                            row = GetCSVRow(CSVItems.ToArray());
                            csvService.WriteCSVRow(row);
                        }
                    }
                }
                // Advances the page before the loop condition runs, so the next iteration requests
                // the following page.
                PageParams.PageNumber++;
            } while (Resources != null && Resources.Pages.HasNextPage);
            // Returns the content collected by csvService since the header write. The caller
            // receives it as a MemoryStream.
            var stream = csvService.GetStreamAndClose();

            return stream;
        }

        /// <summary>Genarates Work Load Specific CSV Report</summary>
        /// <typeparam name="TResource">Type of Resource</typeparam>
        /// <param name="fileName">Name of the file</param>
        /// <param name="project">Project details</param>
        /// <param name="ResourceIDs">List of resource ids</param>
        /// <param name="repository">IRepository object</param>
        /// <param name="csvService">ICSVService Object</param>
        /// <param name="job">Standard Job object</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GenerateResourceWorkLoadDetailedCSV<TResource>(string fileName, Project project, List<long> ResourceIDs, IRepository repository, ICSVService csvService, StandardJob job)
           where TResource : Resource
        {
            // Any existing file is removed first, because FileMode.CreateNew throws if the file
            // already exists.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            using var fs = new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite);
            var resourceDBParam = DataProviderHelper.PrepareResourceDBParam<TResource>();
            // The archive is opened with leaveOpen set to true, so disposing it writes out the zip
            // directory while leaving fs open for the flush and close below.
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Create, true))
            {
                ProcessCSVResults<TResource>(fileName, archive, project, ResourceIDs, repository, csvService, job, resourceDBParam);
            }

            fs.Flush();
            fs.Close();
        }

        /// <summary>
        /// Writes one zip entry per resource and per applicable workload, paging through the stored
        /// workload detail records for that resource. For nested workloads it first collects the
        /// child resources marked for execution and calls itself for them with
        /// isMultiInstanceResources set to true. This changes how entries are named and stops the
        /// children from counting toward the job's progress.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProcessCSVResults<TResource>(string fileName, ZipArchive archive, Project project, List<long> ResourceIDs,
            IRepository repository, ICSVService csvService, StandardJob job, ResourceDBParam resourceDBParam, bool isMultiInstanceResources = false) where TResource : Resource
        {
            HandlerHelper.GetProviderConverterAndModuleSettings(project.SourceType, project.DestinationType, resourceDBParam, out IProviderItemConveter Converter, out ModuleSettings ProjectSettings);
            var resourceRepo = repository.MasterRepo.GetResourceRepo<TResource>(resourceDBParam);
            // Unlike the other reports, only ProjectMode.Migration counts as migration here, and
            // in that mode the destination columns are dropped.
            var IsMigration = project.ProjectMode == ProjectMode.Migration;

            foreach (var resourceID in ResourceIDs)
            {
                var resource = resourceRepo.GetByID(resourceID);
                // Resource IDs that no longer resolve are skipped without writing an entry and
                // without advancing the job counter.
                if (resource == null)
                {
                    continue;
                }
                foreach (var moduleWorkLoadType in ProjectSettings.WorkLoadOrder)
                {
                    var workLoadType = HandlerHelper.GetWorkLoadType(moduleWorkLoadType);
                    var moduleWorkLoadOptions = HandlerHelper.GetModuleWorkLoadOptions(workLoadType, ProjectSettings);
                    var projectWorkLoadOptions = HandlerHelper.GetProjectModuleWorkLoadOptions(workLoadType, project);

                    // A workload is reported if the project marked it or the module treats it as a
                    // default workload, but only if the module also says it applies.
                    if (projectWorkLoadOptions.MarkedForExecution || moduleWorkLoadOptions.IsDefaultWorkLoad)
                    {
                        if (moduleWorkLoadOptions.IsApplicable)
                        {
                            // Parent
                            if (moduleWorkLoadOptions.IsNestedResource)
                            {
                                #region Child SubResources

                                // The children's database location is nested under the parent's
                                // path and the parent's SourceEmailID. The same ID also becomes
                                // SourceResourceID, which is used later in the child entry names.
                                var childResourceDBParam = new ResourceDBParam
                                {
                                    DBRelativePath = $"{moduleWorkLoadOptions.ResourceSettings.DBRelativePath}/{resource.SourceEmailID}",
                                    ResourceName = moduleWorkLoadOptions.ResourceSettings.ResourceName,
                                    SourceResourceID = resource.SourceEmailID
                                };

                                switch (childResourceDBParam.ResourceName)
                                {
                                    case MT.Enum.TEAMS_CHANNEL:
                                        {
                                            var teamsChannelRepo = repository.MasterRepo.GetResourceRepo<TeamChannel>(childResourceDBParam);
                                            var resourceIDS = teamsChannelRepo.Search(x => x.MarkedForExecution == true).Select(x => x.ID).ToList();
                                            // The recursion runs before this workload's entry is
                                            // created and its header written, so each child entry
                                            // is finished and copied before the parent writes its
                                            // own rows.
                                            ProcessCSVResults<TeamChannel>(fileName, archive, project, resourceIDS, repository, csvService, job, childResourceDBParam, true);

                                            break;
                                        }
                                    case SPO.Enum.DOCUMENT_LIBRARY:
                                        {
                                            var teamsChannelRepo = repository.MasterRepo.GetResourceRepo<SiteDocumentLibrary>(childResourceDBParam);
                                            var resourceIDS = teamsChannelRepo.Search(x => x.MarkedForExecution == true).Select(x => x.ID).ToList();
                                            ProcessCSVResults<SiteDocumentLibrary>(fileName, archive, project, resourceIDS, repository, csvService, job, childResourceDBParam, true);

                                            break;
                                        }
                                    case SPO.Enum.GenericList:
                                        {
                                            var teamsChannelRepo = repository.MasterRepo.GetResourceRepo<SiteGenericList>(childResourceDBParam);
                                            var resourceIDS = teamsChannelRepo.Search(x => x.MarkedForExecution == true).Select(x => x.ID).ToList();
                                            ProcessCSVResults<SiteGenericList>(fileName, archive, project, resourceIDS, repository, csvService, job, childResourceDBParam, true);

                                            break;
                                        }

                                    // Any other nested resource name adds no child entries, and
                                    // the parent's own entry is still written.
                                    default:
                                        break;
                                }

                                #endregion Child SubResources
                            }

                            string csvFileName = "";
                            // Child entries are placed under "{parent
                            // SourceEmailID}/{ResourceName}/{child Name}/{workload}.csv".
                            // Top-level entries go under "{SourceEmailID}/{workload}.csv".
                            if (isMultiInstanceResources)
                            {
                                csvFileName = $"{resourceDBParam.SourceResourceID}/{resourceDBParam.ResourceName}/{resource.Name}/{workLoadType}.csv";
                            }
                            else
                            {
                                csvFileName = $"{csvFileName}{resource.SourceEmailID}/{workLoadType}.csv";
                            }
                            // Creates the entry only after any child entries exist. The entry's
                            // stream is opened later, after all of its rows have been collected.
                            var zipArchiveEntry = archive.CreateEntry(csvFileName);
                            var resourceContextRepository = repository.GetResourceRepository<TResource>(resource.SourceEmailID, resourceDBParam);

                            // The header has ten columns normally and seven in migration mode. The
                            // data rows below add or drop the same three destination fields to
                            // stay aligned.
                            var row = !IsMigration
                                ? GetCSVRow(new[] { nameof(ResourceWorkLoadDetails.SourceID), nameof(ResourceWorkLoadDetails.DestinationID), nameof(ResourceWorkLoadDetails.Status), nameof(ResourceWorkLoadDetails.SourceName), nameof(ResourceWorkLoadDetails.DestinationName), nameof(ResourceWorkLoadDetails.SourcePath), nameof(ResourceWorkLoadDetails.DestinationPath), nameof(ResourceWorkLoadDetails.ErrorJSON), nameof(ResourceWorkLoadDetails.Note), nameof(ResourceWorkLoadDetails.Size) })
                                : GetCSVRow(new[] { nameof(ResourceWorkLoadDetails.SourceID), nameof(ResourceWorkLoadDetails.Status), nameof(ResourceWorkLoadDetails.SourceName), nameof(ResourceWorkLoadDetails.SourcePath), nameof(ResourceWorkLoadDetails.ErrorJSON), nameof(ResourceWorkLoadDetails.Note), nameof(ResourceWorkLoadDetails.Size) });
                            csvService.WriteCSVRow(row);

                            var pageParams = new PagingParams
                            {
                                PageNumber = 1,
                                PageSize = 2000
                            };
                            // Records are requested in ascending order, 2000 per page.
                            var filterParams = new FilterParams { Descending = false };

                            PagedList<ResourceWorkLoadDetails> resourceWorkLoadDetailsPagedList = null;
                            do
                            {
                                try
                                {
                                    resourceWorkLoadDetailsPagedList = resourceContextRepository.ResourceReportRepo.GetAllRecords(workLoadType, pageParams, filterParams);
                                }
                                catch
                                {
                                    // If the report repository throws, paging stops, and the entry
                                    // is still written with whatever rows were collected, at least
                                    // the header.
                                    break;
                                }

                                if (resourceWorkLoadDetailsPagedList != null && resourceWorkLoadDetailsPagedList.Items.Count > 0)
                                {
                                    foreach (var item in resourceWorkLoadDetailsPagedList.Items)
                                    {
                                        if (item.WorkLoadType == WorkLoadType.SiteGenericList || item.WorkLoadType == WorkLoadType.Site)
                                        {
                                            var URL = "";
                                            var workingSite = (Site)Convert.ChangeType(resource, typeof(Site));
                                            URL = workingSite.DestinationUrl;
                                            item.DestinationPath = URL[(URL.LastIndexOf("/") + 1)..];
                                        }

                                        // Hack to resolve the issue of child resource null name display
                                        if (item.WorkLoadType == WorkLoadType.SiteGenericListItem)
                                        {
                                            item.SourcePath = item.DestinationPath = resource.Name;
                                        }

                                        // Cells are added in the same order as the header chosen
                                        // above: source ID, then destination ID, status, source
                                        // name, destination name, source path, destination path,
                                        // error, note and size, with destination cells omitted in
                                        // migration mode.
                                        var resultSet = new List<string>
                                        {
                                            item.SourceID,
                                        };
                                        if (!IsMigration)
                                        {
                                            resultSet.Add(item.DestinationID);
                                        }
                                        resultSet.Add(item.Status.ToString());
                                        // Commas are replaced with spaces in names, paths, notes
                                        // and error text so they do not break the unescaped
                                        // columns.
                                        resultSet.Add(item.SourceName?.Replace(",", " "));
                                        if (!IsMigration)
                                        {
                                            resultSet.Add(item.DestinationName?.Replace(",", " "));
                                        }
                                        resultSet.Add(item.SourcePath?.Replace(",", " "));

                                        if (!IsMigration)
                                        {
                                            resultSet.Add(item.DestinationPath?.Replace(",", " "));
                                        }
                                        resultSet.Add(item.ErrorJSON?.Replace(",", " "));
                                        resultSet.Add(item.Note?.Replace(",", " "));
                                        // Item sizes are formatted with the same unit conversion
                                        // as the summary report, for example 2048 becomes "2.00
                                        // KB".
                                        resultSet.Add(ConvertSizeToUnits(item.Size));

                                        var csvLine = GetCSVRow(resultSet.ToArray());
                                        csvService.WriteCSVRow(csvLine);
                                    }
                                }
                                // The next page number is set before the HasNextPage check, and
                                // the loop also ends when the last fetch left the list null.
                                pageParams.PageNumber++;
                            } while (resourceWorkLoadDetailsPagedList != null && resourceWorkLoadDetailsPagedList.Pages.HasNextPage);

                            // Takes everything written to csvService since this entry's header as
                            // the content of this entry.
                            var stream = csvService.GetStreamAndClose();

                            using var writer = zipArchiveEntry.Open();
                            // The stream is rewound so the copy into the zip entry starts from its
                            // first byte. The entry stream is disposed when the enclosing block
                            // ends, before the next entry is created.
                            stream.Seek(0, SeekOrigin.Begin);
                            stream.CopyTo(writer);
                        }
                    }
                }

                // Progress is counted once per top-level resource that was found, after all its
                // workloads have been written. It is saved to the job repository each time.
                if (!isMultiInstanceResources)
                {
                    job.CompletedWork++;
                    job.LastUpdatedOn = DateTime.Now;
                    repository.MasterRepo.StandardJobRepo.Update(job);
                }
            }
        }

        /// <summary>Generates Resource List CSV</summary>
        /// <typeparam name="TResource">Type of Resource</typeparam>
        /// <param name="Repository">IRepository object</param>
        /// <param name="csvService">ICSVService Object</param>
        /// <param name="IsMarkedForExecutionRequired">Marked For Execution Required?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MemoryStream GetResourceListCSV<TResource>(IRepository Repository, ICSVService csvService, bool IsMarkedForExecutionRequired = true)
           where TResource : Resource
        {
            var ResourceDBParam = DataProviderHelper.PrepareResourceDBParam<TResource>();
            var repo = Repository.MasterRepo.GetResourceRepo<TResource>(ResourceDBParam);
            // Migration mode is taken from the repository's default project, not from a project
            // passed in.
            Project Default_Project = Repository.MasterRepo.ProjectRepo.GetDefaultProject();
            bool IsMigration = Default_Project.ProjectMode == ProjectMode.Migration || Default_Project.ProjectMode == ProjectMode.TenantMigration || Default_Project.ProjectMode == ProjectMode.MigrationWithoutPermission;

            // Pages hold 100 resources and are sorted by ID in ascending order, so the list comes
            // out in ID order.
            var pageParams = new PagingParams
            {
                PageNumber = 1,
                PageSize = 100
            };
            var filterParams = new FilterParams { Descending = false, SortBy = nameof(Resource.ID) };

            // The resource display name from the helper is appended to both header labels.
            string ResourceName = PrinoVex.Web.Common.Helper.GetResourName(typeof(TResource).FullName);
            // The header has a leading source column, plus a destination column outside
            // migration mode and always for SPO, whose rows put the source URL and the
            // destination URL in those positions.
            var headerList = new List<string>() { "Source Email ID-" + ResourceName };

            if (!IsMigration || ResourceDBParam.ResourceName == PrinoVex.Web.Common.Constants.Module.SPO)
            {
                headerList.Add("Destination Email ID-" + ResourceName);
            }
            // When selection is requested, a last column shows each resource's MarkedForExecution
            // flag.
            if (IsMarkedForExecutionRequired)
            {
                headerList.Add("Selected for execution");
            }
            string row = CSVUtil.GetCSVRow(headerList.ToArray());
            csvService.WriteCSVRow(row);

            PagedList<TResource> Resources = null;

            do
            {
                // Keeps fetching pages until a call returns null or reports no next page. A null
                // Items list only skips that page.
                Resources = repo.GetAll(pageParams, filterParams);

                if (Resources?.Items != null)
                {
                    foreach (var Resource in Resources.Items)
                    {
                        var csvRowColumns = new List<string>();
                        if (ResourceDBParam.ResourceName == PrinoVex.Web.Common.Constants.Module.SPO)
                        {
                            // As in the summary report, the SPO branch needs the resource to be a
                            // Site instance at runtime.
                            var site = (Site)Convert.ChangeType(Resource, typeof(Site));
                            csvRowColumns.Add(site.SourceUrl);
                            csvRowColumns.Add(site.DestinationUrl);
                        }
                        else
                        {
                            csvRowColumns.Add(Resource.SourceEmailID);
                            if (!IsMigration)
                            {
                                csvRowColumns.Add(Resource.DestinationEmailID);
                            }
                        }

                        if (IsMarkedForExecutionRequired)
                        {
                            // The boolean is written as "TRUE" or "FALSE".
                            csvRowColumns.Add(Resource.MarkedForExecution.ToString().ToUpper());
                        }

                        var csvRow = CSVUtil.GetCSVRow(csvRowColumns.ToArray());
                        csvService.WriteCSVRow(csvRow);
                    }
                }
                pageParams.PageNumber++;
            } while (Resources != null && Resources.Pages.HasNextPage);

            // Returns the header and every row written above as one stream.
            var stream = csvService.GetStreamAndClose();
            return stream;
        }
    }
}
