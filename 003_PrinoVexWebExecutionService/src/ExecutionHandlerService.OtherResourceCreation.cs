/*
 * Creates in a destination provider the stored resources that are marked for execution and reads
 * them from a source provider. The destination's existing items are read into memory once, then
 * the marked records are paged from the database and each page is handled on a background task
 * while the next page is fetched. Each record is converted by a converter method found by
 * reflection and written through a Create method also found by reflection. The record's marked
 * flag and the job's progress counters are then updated. Repository updates made from the task are
 * serialized on paramsObj.semaphoreLock.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Web.ExecutionHandler.Converter;
using System.Reflection;
using PrinoVex.Web.ExecutionService.Utility;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionService.Model;
using PrinoVex.Web.ExecutionService.Services;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {

        /// <summary>
        /// SharedResource is the stored record type and ResultProviderItem the provider-side type.
        /// The resourceName value is placed in the reflected Create/Read method names, and
        /// PreProcessCreateResource, when given, runs before every record.
        /// </summary>
        private void ExecuteResources<SharedResource, ResultProviderItem>(HandlerCommandParams paramsObj, IRepository dataRepo, StandardJob job,
            ConditionalDataConverterPlugin convertorInfo, Common.ResourceName resourceName,
            Action PreProcessCreateResource = null)
            where SharedResource : Resource
           where ResultProviderItem : ProviderItem
        {

            // Both facades are built from the project's default auth configurations and provider
            // types, and are used only through the methods looked up below.
            var SourceFacade = ProviderFacadesUtil.GetInitializedProviderFacade(paramsObj.Project.GetDefaultSourceAuthConfig(), paramsObj.Project.SourceType);
            var DestinationFacade = ProviderFacadesUtil.GetInitializedProviderFacade(paramsObj.Project.GetDefaultDestinationAuthConfig(), paramsObj.Project.DestinationType);
            var ResourceDBParam = DataProviderHelper.PrepareResourceDBParam<SharedResource>();
            // Marked records are fetched five at a time, and PageNumber is raised after each
            // fetch, so pages 1, 2, 3 and on are requested in order.
            var paginationParams = new PagingParams { PageNumber = 1, PageSize = 5 };
            var filterParam = new FilterParams { Descending = false,  };

            HandlerHelper.GetProviderConverterAndModuleSettings(
                    paramsObj.Project.SourceType,
                    paramsObj.Project.DestinationType,
                    ResourceDBParam,
                    out ResultProviderItem providerConveter,
                    out ModuleSettings moduleSettings
                );
            var resourceRepo = dataRepo.MasterRepo.GetResourceRepo<SharedResource>(ResourceDBParam);

            // The team and group lists are loaded onto the converter only when the converter info
            // asks for them, and before any conversion runs.
            if (convertorInfo.ShouldUseTeam)
                providerConveter.TeamCollection = dataRepo.MasterRepo.TeamRepo.GetAll().ToList();
            if (convertorInfo.ShouldUseGroup)
                providerConveter.GroupCollection = dataRepo.MasterRepo.GroupRepo.GetAll().ToList();
            DBWithPageItems<SharedResource> resourceList;
            List<string> internalKeys = new List<string>
            {
                typeof(Team).FullName,typeof(Group).FullName
            };
            // This is true only when SharedResource is exactly Team or Group, compared by full
            // type name.
            bool UseInternalID = internalKeys.Exists(e => e == typeof(SharedResource).FullName);

            // These strings are passed to GetMethod as method names, so a facade must expose
            // members with exactly these names, including the parameter text. Otherwise GetMethod
            // returns null.
            var writeMethodSummary = string.Format("Create{0}(System.Object)", resourceName);
            var readMethodSummary = string.Format("Read{0}(System.Collections.Generic.Dictionary`2<PrinoVex.Web.Common.IgnoreCaseString,System.String>)", resourceName);
            var DestinationReadMethodQuerySummary = string.Format("Read{0}(System.Collections.Generic.Dictionary`2<System.String,System.String>)",
                resourceName);
            // The converter method takes the provider item and a ConverterParam, and every call
            // below passes null for the ConverterParam.
            var ConvertMethod = providerConveter.GetType().GetMethod(ResourceDBParam.ConvertMethodName,
                new Type[] { typeof(ResultProviderItem), typeof(ConverterParam) });
            // The write method is invoked with ?., so a missing Create method means nothing is
            // written. The record is still counted in SuccessWork.
            var WriteSingleMethod = DestinationFacade.GetType().GetMethod(writeMethodSummary, new Type[] { typeof(ResultProviderItem) });
            // ReadSingleMethod is invoked without a null check. If it is missing, the Invoke
            // throws, the per-record catch absorbs it, and the record still counts as done.
            var ReadSingleMethod = SourceFacade.GetType().GetMethod(readMethodSummary, new Type[] { typeof(ProviderSelect) });
            var readResourceMethod = DestinationFacade.GetType().GetMethod(DestinationReadMethodQuerySummary, new Type[] { typeof(ProviderQuery) });
            // Destination reads use pages of twenty. If the destination facade has no matching
            // read method, prev is null and the destination list stays empty.
            var prev = (IPageIterator<ResultProviderItem>)readResourceMethod?.Invoke(DestinationFacade, new object[] { new ProviderQuery { PageSize = 20 } });
            var DestinationResourceItemList = new List<ResultProviderItem>();
            // The do-while takes the first page before it asks HasNextPage, so a single-page
            // result is still read.
            if (prev != null) do
            {
                DestinationResourceItemList.AddRange(prev.GetPageData());
            } while (prev.HasNextPage());
            Task waitableExecution = null;
            do
            {
                resourceList = resourceRepo.GetMarkedForExecution(paramsObj.Project.ID, paginationParams, filterParam);
                if (resourceList == null || resourceList.Items == null)
                {
                    // An empty or missing page ends the paging; the task already started is
                    // still waited for below.
                    break;
                }
                // TotalWork follows the database's current count of marked records and is saved
                // only when the count changes.
                if (job.TotalWork != resourceList.Pages.TotalItems)
                {
                    job.TotalWork = resourceList.Pages.TotalItems;
                    dataRepo.MasterRepo.StandardJobRepo.Update(job);
                }
                // At most one page is processed while the next is being fetched. Each task is
                // handed the page fetched for it, so the next fetch does not change what it reads.
                waitableExecution?.Wait();
                var page = resourceList;
                waitableExecution = new Task(() => TaskMethod(page));
                waitableExecution.Start();
                paginationParams.PageNumber++;
            } while (resourceList.Pages.HasNextPage);
            waitableExecution?.Wait();

            // Processes the records of the page it is handed.
            void TaskMethod(DBWithPageItems<SharedResource> page)
            {
                foreach (var resourceItem in page.Items)
                {
                    var r = resourceItem;

                    try
                    {
                        if (PreProcessCreateResource != null)
                        {
                            PreProcessCreateResource();
                        }
                        // Team and Group records are converted and written as stored. Any failure
                        // is swallowed. Other records are written once, after the source re-read
                        // below.
                        if (UseInternalID) try
                        {
                            // The stored record is converted directly. No source read or
                            // destination match happens for Team and Group.
                            var providerItem = ConvertMethod.Invoke(
                                providerConveter, new object[] { r, null }) as ResultProviderItem;

                            var createSingleResResult = WriteSingleMethod?.Invoke(DestinationFacade, new object[] { providerItem });

                            // Progress is broadcast only when required: a summary built from the
                            // record and the write result, plus the UTC time, is serialized and
                            // pushed.
                            if (IsProgressJsonBroadCastRequired())
                            {
                                // A ResourceController is built with null arguments only to
                                // produce the creation summary.
                                var resController = new ResourceController(null, null, null);
                                var resListSummary = resController.GetCreateResourcesSummary(r, createSingleResResult as SingleResourceCreationResult);
                                PushLogStatusResult(JsonConvert.SerializeObject(new
                                {
                                    summary = resListSummary,
                                    datetime = DateTime.UtcNow,
                                }, MMModelExtensions.Forever.GetJsonFormatting(),
                                JsonSerializerSettingsProvider.JsonDateTypeSerializerSetting));
                            }
                        }
                        catch (Exception)
                        {

                        }

                        if (!UseInternalID)
                        {
                            // The record's primary keys act both as the source read query and as
                            // the match criteria against the cached destination items.
                            var read_params = ResourceDBParam.GetPrimaryKeysFromResourceObj(r);
                            var r_single = ReadSingleMethod.Invoke(SourceFacade, new object[] { read_params });

                            // A destination item matches when the string form of each key property
                            // equals the key value. The first match is used. With no keys the
                            // lambda returns true, so the first cached item matches.
                            var destItem = DestinationResourceItemList.Where(e =>
                            {
                                foreach (var sp in read_params)
                                {
                                    if (ResourceDBParam.GetValueOfProperty(e, sp.Key).ToString() != sp.Value.ToString())
                                    {
                                        return false;

                                    }
                                }
                                return true;
                            }).FirstOrDefault();
                            // The freshly read source item is converted, not the stored record.
                            var providerItem = ConvertMethod.Invoke(
                                providerConveter, new object[] { r_single, null }) as ResultProviderItem;
                            if (destItem != null)
                            {
                                // The matched destination item and the converted item are passed
                                // to FieldCloner before the write. This step is skipped when
                                // nothing matched.
                                FieldCloner.DeepCloneField(providerItem, destItem);
                            }
                            var createSingleResResult = WriteSingleMethod?.Invoke(DestinationFacade,
                                new object[] { providerItem });
                            // The shared lock serializes these record updates with the job counter
                            // updates below.
                            lock (paramsObj.semaphoreLock)
                            {
                                // Success is read by calling a parameterless IsSuccess through
                                // reflection. A null result, a missing method or a non-bool return
                                // all count as failure, and the record stays marked for a later
                                // run.
                                if (createSingleResResult?.GetType().GetMethod("IsSuccess")?.Invoke(createSingleResResult, null)
                                    is bool result && result)
                                {
                                    if (paramsObj.selectedDestinationVariableRuleLibItemTempMap != null)
                                    {
                                        // TryAddorUpdateFields takes r by ref, so the record
                                        // updated below may be the one it returns.
                                        var readWriteResult = TryAddorUpdateFields(ref r, paramsObj.selectedDestinationVariableRuleLibItemTempMap, destItem as ProviderItem, providerItem);
                                        if (readWriteResult != null)
                                        {
                                            // This counts the custom data entries not in a final
                                            // SUCCESS state. Zero means every field is done and
                                            // the record is unmarked. Otherwise the record is
                                            // saved and stays marked.
                                            var count = r.CustomDataCollection.Count(e => !e.DataStatus.IsFinalStatus(FinalStatusType.SUCCESS));
                                            if (count == 0)
                                            {
                                                resourceRepo.ModifyMarkedForExecutionField(r.ID, false);
                                            }
                                            else
                                            {
                                                resourceRepo.Update(r);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a variable rule map, a successful write alone is
                                        // enough to unmark the record.
                                        resourceRepo.ModifyMarkedForExecutionField(r.ID, false);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // SuccessWork rises once for every record the task handles, including failed
                    // writes and swallowed exceptions, and the job is saved each time.
                    lock (paramsObj.semaphoreLock)
                    {
                        job.SuccessWork++;
                        dataRepo.MasterRepo.StandardJobRepo.Update(job);
                    }
                }
            }
        }
    }
}
