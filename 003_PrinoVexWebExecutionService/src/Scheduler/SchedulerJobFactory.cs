/*
 * A Quartz job factory that resolves each job from its own DI scope and tracks that scope, keyed
 * by the job instance, until Quartz returns the job. Scoped dependencies therefore live for a
 * single execution.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace PrinoVex.Web.ExecutionService.Scheduler {
    public class SchedulerJobFactory : IJobFactory {
        protected readonly IServiceProvider ServiceProvider;
        protected readonly ConcurrentDictionary<IJob, IServiceScope> _scopes;

        public SchedulerJobFactory(IServiceProvider ServiceProvider) {
            _scopes = new ConcurrentDictionary<IJob, IServiceScope>();
            this.ServiceProvider = ServiceProvider;
        }
        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler) {
            var scope = ServiceProvider.CreateScope();
            IJob job = null;
            try {
                job = scope.ServiceProvider.GetRequiredService(bundle.JobDetail.JobType) as IJob;
            }
            catch {
                // The new scope is disposed before rethrowing, so a failed resolution leaves
                // nothing open.
                scope.Dispose();
                throw;
            }
            // TryAdd fails when this exact instance is already tracked, for example if the
            // container hands out one shared job object to overlapping firings.
            if (!_scopes.TryAdd(job, scope)) {
                scope.Dispose();
                throw new Exception("Unable to track IServiceScope for new job.");
            }
            return job;
        }
        public void ReturnJob(IJob job) {
            // Jobs that are not tracked, such as ones already returned, are ignored.
            if (_scopes.TryRemove(job, out var scope)) {
                scope.Dispose();
            }
        }
    }
}
