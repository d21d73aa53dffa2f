/*
 * Lets Quartz build scheduled jobs through the Prism container, so each job type's constructor
 * dependencies are resolved. Jobs that Quartz hands back are disposed when they implement
 * IDisposable.
 */
using Prism.Ioc;
using Quartz;
using Quartz.Spi;
using System;

namespace Eldavo.RalveNix.Core.Factories
{
    public class DryIoCJobFactory : IJobFactory
    {
        private readonly IContainerExtension _containerExtension;

        public DryIoCJobFactory(IContainerExtension containerExtension)
        {
            _containerExtension = containerExtension;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            var jobDetail = bundle.JobDetail;
            var jobType = jobDetail.JobType;
            try
            {
                // If the resolved object is not an IJob, the as cast returns null rather than
                // throwing.
                return _containerExtension.Resolve(jobType) as IJob;
            }
            catch (Exception ex)
            {
                // Any resolution failure is wrapped in a SchedulerException that names the job
                // type, with the original exception kept as the inner exception.
                var se = new SchedulerException($"Problem instantiating class '{jobDetail.JobType.FullName}'", ex);
                throw se;
            }
        }
        public void ReturnJob(IJob job)
        {
            var disposable = job as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
