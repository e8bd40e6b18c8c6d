/*
 * Completes a stock check job once all of its forms have finished, reacting to status changes of
 * single forms. It switches to the form's tenant. When the new status is Closed, Pass or Stop and
 * the form belongs to a job, it loads all forms of that job. The form in the event is left out of
 * the completeness test, its ending status being taken from the event. Any exception is logged and
 * not rethrown, so the failure does not reach whoever published the event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    /// <summary>
    /// 监听盘点单状态，比如完成时完成盘点任务
    /// </summary>
    public class StoreCheckFormStatusChangedLocalEventHandler : ILocalEventHandler<StoreCheckFormStatusChangedEventData>, ITransientDependency
    {
        private readonly IStoreCheckJobRepository _storeCheckJobRepository;
        private readonly IStoreCheckJobManager _storeCheckJobManager;
        private readonly IStoreCheckFormRepository _storeCheckFormRepository;

        public ICurrentTenant CurrentTenant { get; set; }
        protected ILogger<StoreCheckFormStatusChangedLocalEventHandler> Logger { get; }

        public StoreCheckFormStatusChangedLocalEventHandler(IStoreCheckJobRepository storeCheckJobRepository,
         IStoreCheckJobManager storeCheckJobManager,
         IStoreCheckFormRepository storeCheckFormRepository,
            ILogger<StoreCheckFormStatusChangedLocalEventHandler> logger)
        {
            _storeCheckJobRepository = storeCheckJobRepository;
            _storeCheckJobManager = storeCheckJobManager;
            _storeCheckFormRepository = storeCheckFormRepository;
            Logger = logger ?? NullLogger<StoreCheckFormStatusChangedLocalEventHandler>.Instance;
        }

        /// <summary>
        /// The attribute runs the handler in a transactional unit of work. The method is virtual so
        /// the interception that applies the attribute can wrap it.
        /// </summary>
        [UnitOfWork(true)]
        public virtual async Task HandleEventAsync(StoreCheckFormStatusChangedEventData eventData)
        {
            try
            {
                // Repository and job-manager calls inside this block act for the form's tenant.
                // The previous tenant is restored on dispose.
                using (CurrentTenant.Change(eventData.Entity.TenantId))
                {
                    Logger.LogWarning($"盘点单{eventData.Entity.Id}状态变化.");
                    if (eventData.NewStatus == StoreCheckFormStatus.Closed || eventData.NewStatus == StoreCheckFormStatus.Pass || eventData.NewStatus == StoreCheckFormStatus.Stop)
                    {
                        Logger.LogWarning($"盘点单{eventData.Entity.Id}结束了.");
                        if (eventData.Entity.JobId.HasValue)
                        {
                            var storeCheckForms = await _storeCheckFormRepository.GetListByJobIdAsync(eventData.Entity.JobId.Value).ConfigureAwait(false);
                            // All on an empty sequence is true, so a job whose only form is this
                            // one is completed at once.
                            if (storeCheckForms.Where(x => x.Id != eventData.Entity.Id).All(x => x.IsCompleted()))
                            {
                                await _storeCheckJobManager.CompletAsync(eventData.Entity.JobId.Value).ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("更新盘点任务：" + ex.Message);
                Logger.LogException(ex);
            }
        }
    }
}
