/*
 * Gets the stored record for a standard job by name and resource and readies it for a new run, or
 * creates and inserts one if none exists. A record already in the Running state is returned
 * unchanged, so callers get the live job back instead of resetting it.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ExecutionService.Utility
{
    public static class JobUtil
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static StandardJob GetStandardJob(IRepository Repository, StandardJobName standardJobName, ResourceName ResourceName, string jobConfiguration)
        {
            StandardJob standardJob = Repository.MasterRepo.StandardJobRepo.GetbyName(standardJobName, ResourceName);
            if (standardJob != null)
            {
                // Any status other than Running, including a finished or failed one, is reset:
                // error cleared, progress counters set to zero and CompletedOn set to
                // DateTime.MinValue before the update is saved.
                if (standardJob.Status != JobStatus.Running)
                {
                    standardJob.Status = JobStatus.Pending;
                    standardJob.Error = null;
                    standardJob.StartedOn = standardJob.LastUpdatedOn = DateTime.Now;
                    standardJob.CompletedWork = standardJob.TotalWork = 0;
                    standardJob.CompletedOn = DateTime.MinValue;
                    // An empty configuration string is stored as null, both here and for a newly
                    // inserted job.
                    standardJob.JobConfiguration = string.IsNullOrEmpty(jobConfiguration) ? null : jobConfiguration;
                    Repository.MasterRepo.StandardJobRepo.Update(standardJob);
                }
            }
            else
            {
                standardJob = new StandardJob
                {
                    Name = standardJobName,
                    ResourceName = ResourceName,
                    Status = JobStatus.Pending,
                    StartedOn = DateTime.Now,
                };
                standardJob.JobConfiguration = string.IsNullOrEmpty(jobConfiguration) ? null : jobConfiguration;
                Repository.MasterRepo.StandardJobRepo.Insert(standardJob);
            }
            return standardJob;
        }    
    }
}
