/*
 * Imports a standard job's CSV file into user or group resource records, and can wait for a job to
 * finish. ProcessResourceCSVForCobra opens the job's file and skips the header. For each row it
 * finds the resource by source email, ignoring case, or creates one, and saves the records in
 * batches. It also writes progress back to the job as it goes. The two wrappers give the column
 * count and a callback that sets fields specific to each type. CheckForStanardJobInProgress polls
 * the in-memory job once a second until it reaches a terminal status.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
        private void CheckForStanardJobInProgress(HandlerCommandParams command, PrinoVex.Web.DataProvider.IRepository dataService, PrinoVex.Web.DataProvider.Model.Master.StandardJob standardJob)
        {
            // A null job is logged and the method returns at once instead of waiting.
            if (standardJob == null)
            {
                _logger.LogError($"Standard job null on project launch");
                return;
            }
            while (true)
            {
                // The loop only ends on Completed, Failed or Terminated. The status is read from
                // the same object each time, so it only changes if something else updates that
                // instance.
                if (standardJob.Status == PrinoVex.Web.DataProvider.Model.JobStatus.Completed |
                    standardJob.Status == PrinoVex.Web.DataProvider.Model.JobStatus.Failed |
                    standardJob.Status == PrinoVex.Web.DataProvider.Model.JobStatus.Terminated
                    )
                {
                    break;
                }

                // There is no timeout, so a status that never becomes terminal keeps the calling
                // thread blocked here.
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void ProcessResourceCSVForCobra<TResource>(HandlerCommandParams command, PrinoVex.Web.DataProvider.IRepository dataService, PrinoVex.Web.DataProvider.Model.Master.StandardJob standardJob,
            int csvFieldCount,
            Action<TResource, string[]> customMethod = null)
            where TResource : PrinoVex.Web.DataProvider.Model.Master.Resource, new()
        {
            var param = PrinoVex.Web.DataProvider.DataProviderHelper.PrepareResourceDBParam<TResource>();
            var repo = dataService.MasterRepo.GetResourceRepo<TResource>(param);
            using (var str = OpenStandardJobFile(standardJob.Name))
            {

                string line = string.Empty;

                List<TResource> lstResourceToAdd = new List<TResource>();

                // Read header file

                str.ReadLine();
                // cnt counts every data row read, including rejected ones. The header is not
                // counted, so the first data row gives cnt 1 and is logged as row 2, its line
                // number in the file.
                int cnt = 0;
                while ((line = str.ReadLine()) != null)
                {
                    // A plain comma split means a quoted value containing a comma adds columns,
                    // and the row is rejected as a mismatch.
                    var options = new { fields = line.Split(',') };
                    cnt++;
                    if (options.fields.Length != csvFieldCount)
                    {
                        _logger.LogError(string.Format($"Column mismatch detected at row {cnt + 1}"));
                        continue;
                    }

                    var entity = repo.Get(
                        c => c.SourceEmailID.ToLower() == options.fields[0].Trim().ToLower()
                        );

                    if (entity == null)
                        entity = new TResource();
                    entity.SourceEmailID = options.fields[0].Trim();
                    entity.DestinationEmailID = options.fields[1].Trim();
                    entity.ProjectID = command.Project.ID;
                    customMethod?.Invoke(entity, options.fields);
                    // The repository cannot see entities still waiting in the batch, so a repeated
                    // source email would otherwise be queued twice. The earlier pending entity is
                    // dropped instead. This comparison is exact after trimming.
                    var index = lstResourceToAdd.FindIndex(c => c.SourceEmailID == entity.SourceEmailID);
                    if (index > -1)
                        lstResourceToAdd.RemoveAt(index);


                    lstResourceToAdd.Add(entity);
                    // The list is cleared after each save, so the batch is saved whenever it holds
                    // 100 entities.
                    if (lstResourceToAdd?.Count % 100 == 0)
                    {
                        repo.Update(lstResourceToAdd);
                        lstResourceToAdd.Clear();
                    }
                    // Progress is saved at most about every 10 seconds. Math.Abs is used because
                    // the difference is last update minus now. Both TotalWork and CompletedWork
                    // are set to the rows read so far.
                    var diff = standardJob.LastUpdatedOn - DateTime.Now;
                    if (Math.Abs(diff.TotalSeconds) > 10)
                    {
                        standardJob.TotalWork = standardJob.CompletedWork = cnt;
                        standardJob.LastUpdatedOn = DateTime.Now;
                        dataService.MasterRepo.StandardJobRepo.Update(standardJob);
                    }
                }
                // Saves the final partial batch. When the batch was just emptied by a save of 100,
                // this block, including its progress write, is skipped.
                if (lstResourceToAdd?.Count > 0)
                {
                    standardJob.TotalWork = standardJob.CompletedWork = cnt;
                    standardJob.LastUpdatedOn = DateTime.Now;
                    dataService.MasterRepo.StandardJobRepo.Update(standardJob);

                    repo.Update(lstResourceToAdd);
                }
            }
        }

        private void ProcessUserSourceTagsCSVForCobra(HandlerCommandParams command, PrinoVex.Web.DataProvider.IRepository dataService, PrinoVex.Web.DataProvider.Model.Master.StandardJob standardJob)
        {
            // User rows have three columns: source email, destination email and a flag. bool.Parse
            // throws on anything other than true or false, and nothing here catches it.
            ProcessResourceCSVForCobra<PrinoVex.Web.DataProvider.Model.Master.User>(command, dataService, standardJob, 3, (r, fields) =>
            {
                r.MarkedForExecution = bool.Parse(fields[2]);
            }
            );
        }

        private void ProcessGroupSourceTagsCSVForCobra(HandlerCommandParams command, PrinoVex.Web.DataProvider.IRepository dataService, PrinoVex.Web.DataProvider.Model.Master.StandardJob standardJob)
        {
            ProcessResourceCSVForCobra<PrinoVex.Web.DataProvider.Model.Master.Group>(command, dataService, standardJob, 2, (r, fields) =>
            {
                r.DestinationEmailID = r.SourceEmailID;
                r.MarkedForExecution = bool.Parse(fields[1]);
            }
            );
        }
    }
}
