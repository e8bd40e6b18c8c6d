/*
 * Reacts to the local entity-created event for a StoreCheckJob by creating its check form when the
 * job's tenant allows it. The handler switches to the job's tenant, reads the auto-generate
 * setting with fallback enabled, and calls the form manager only when the value parses as true,
 * all inside a transactional unit of work.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreCheckForms;
using JetBrains.Annotations;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.StoreCheckJobs
{
    /// <summary>
    /// 当生成新的盘点任务时候触发创建盘点单
    /// </summary>
    public class StoreCheckJobEntityCreatedLocalEventHandler : ILocalEventHandler<EntityCreatedEventData<StoreCheckJob>>, ITransientDependency
    {

        private readonly ISettingManager _settingManager;
        private readonly IStoreCheckFormManager _storeCheckFormManager;
        public ICurrentTenant CurrentTenant { get; private set; }
        public StoreCheckJobEntityCreatedLocalEventHandler(
            ICurrentTenant tenant,
            ISettingManager settingManager,
            IStoreCheckFormManager  storeCheckFormManager)
        {
            CurrentTenant = tenant;
            _settingManager = settingManager;
            _storeCheckFormManager = storeCheckFormManager;
        }
        [UnitOfWork(true)]
        public virtual async Task HandleEventAsync(EntityCreatedEventData<StoreCheckJob> eventData)
        {
            // Scopes both the setting lookup and the form creation to the job's tenant; disposing
            // the scope restores the previous tenant.
            using (CurrentTenant.Change(eventData.Entity.TenantId))
            {
                var setting = await _settingManager.GetOrNullForCurrentTenantAsync("SparePartManagement.CheckForms.AutoGenerateForms", true);

                // A missing setting counts as "False"; Convert.ToBoolean accepts "True" or "False"
                // in any case and throws FormatException for other text.
                if (Convert.ToBoolean(setting ?? "False"))
                {
                    await _storeCheckFormManager.CreateByJobAsync(eventData.Entity);
                }
            }

           
        }
    }
}
