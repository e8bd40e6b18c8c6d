/*
 * Domain service for the plan lifecycle: create, edit, publish and stop. Plans are created and
 * edited into Pendding, and edits are refused while a plan is Runing. PublishAsync moves a
 * Pendding or Stop plan to Runing and, for single-run plans, creates one job per bound room
 * through IStoreCheckJobManager; StopAsync moves a plan to Stop and can cancel its running jobs.
 * CheckPeriodicPlan applies the same periodic-plan rules on create and on update, throwing
 * business errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRooms;
using JetBrains.Annotations;
using Volo.Abp;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Data;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.StoreChecks
{
    public class StoreCheckPlanManager : DomainService, IStoreCheckPlanManager
    {

        private readonly IStoreCheckPlanRepository _storeCheckPlanRepository;
        private readonly IStoreCheckJobManager _storeCheckJobManager;
        public StoreCheckPlanManager(
            IStoreCheckPlanRepository storeCheckPlanRepository,
            IStoreCheckJobManager storeCheckJobManager
            )
        {
            _storeCheckPlanRepository = storeCheckPlanRepository;
            _storeCheckJobManager = storeCheckJobManager;
        }

        public async Task<StoreCheckPlan> CreateAsync(
            [NotNull] string name,
            DateTime dateBegin,
            DateTime? dateEnd,
            StoreCheckPlanType planType = StoreCheckPlanType.OnTime,
            [CanBeNull] string cron = null,
            [NotNull] string scheduleDisplay = null,
            int periodDay = 0,
            int periodHour = 0,
            List<Guid> roomIds = null,
            bool auditCheckFormIsNecessary = false,
            [CanBeNull] string workflowKey = null,
            string description = null
            )
        {

            // The constructor runs its own checks first, so an OnTime plan with a null cron throws
            // the constructor's argument error before error 00003 can be raised.
            var storeCheckPlan = new StoreCheckPlan(
                GuidGenerator.Create(),
                name,
                dateBegin,
                dateEnd,
                planType,
                cron,
                scheduleDisplay,
                periodDay,
                periodHour,
                description,
                auditCheckFormIsNecessary,
                workflowKey,
                CurrentTenant.Id
                );
            // Catches what the constructor lets through: an OnTime plan with periodDay -1 and
            // periodHour 0 passes the constructor but fails here with 00004.
            CheckPeriodicPlan(storeCheckPlan.PlanType, storeCheckPlan.Cron, storeCheckPlan.PeriodDay, storeCheckPlan.PeriodHour);

            // A null roomIds binds no rooms.
            roomIds?.ForEach(x =>
            {
                storeCheckPlan.AddItem(x);
            });

            return await _storeCheckPlanRepository.InsertAsync(storeCheckPlan);
        }
        /// <summary>
        /// The period is checked before the cron, so an OnTime plan missing both reports 00004;
        /// plans of any other type pass unchecked.
        /// </summary>
        private static void CheckPeriodicPlan(StoreCheckPlanType planType, string cron, int periodDay, int periodHour)
        {
            if (planType == StoreCheckPlanType.OnTime)
            {
                if (periodDay <= 0 && periodHour <= 0)
                {
                    throw new BusinessException("SparePartManagement:00004");
                }
                if (cron.IsNullOrEmpty())
                {
                    throw new BusinessException("SparePartManagement:00003");
                }
            }
        }
        /// <summary>
        /// 创建下一次盘点任务
        /// </summary>
        /// <param name="storeCheckPlan"></param>
        /// <returns></returns>
        private async Task CreateTaskByOnTimePlan(StoreCheckPlan storeCheckPlan)
        {
            // IsOnTime is true for Single plans, so only single-run plans get jobs here; no job is
            // created here for OnTime plans.
            if (storeCheckPlan.IsOnTime())
            {
                foreach (var item in storeCheckPlan.Items)
                {
                    // The plan is loaded with details, so each item's Room names the job's room.
                    var title = StoreCheckJobHelper.GenerateTitle(storeCheckPlan.Name, item.Room?.Name);
                    // Each job runs from the plan's DateBegin to GetEndTime(). Because the job
                    // manager reuses a job with the same plan, room and start, publishing again
                    // after a stop does not duplicate jobs. A room that is not loaded gives an
                    // empty room name in the title.
                    await _storeCheckJobManager.CreateAsync(storeCheckPlan.Id, item.RoomId, storeCheckPlan.DateBegin, storeCheckPlan.GetEndTime(), title, storeCheckPlan.TenantId);
                }
            }
        }
        public async Task<StoreCheckPlan> UpdateAsync(
            Guid id,
            [NotNull] string name,
            DateTime dateBegin,
            DateTime? dateEnd,
            StoreCheckPlanType planType = StoreCheckPlanType.OnTime,
            [CanBeNull] string cron = null,
            [NotNull] string scheduleDisplay = null,
            int periodDay = 0,
            int periodHour = 0,
            List<Guid> roomIds = null,
            bool auditCheckFormIsNecessary = false,
            [CanBeNull] string workflowKey = null,
            string description = null,
            string concurrencyStamp = null
            )
        {
            var storeCheckPlan = await _storeCheckPlanRepository.GetAsync(id);
            // A plan must be stopped before it can be edited.
            if (storeCheckPlan.Status == StoreCheckPlanStatus.Runing)
            {
                throw new BusinessException("SparePartManagement:00008").WithData("PlanName", storeCheckPlan.Name);
            }
            // A periodic plan takes the same checks as on creation, before any field changes.
            CheckPeriodicPlan(planType, cron, periodDay, periodHour);

            storeCheckPlan.Name = name;
            storeCheckPlan.Cron = cron;
            storeCheckPlan.PeriodDay = periodDay;
            storeCheckPlan.PeriodHour = periodHour;
            storeCheckPlan.Description = description;
            storeCheckPlan.DateBegin = dateBegin;
            storeCheckPlan.DateEnd = dateEnd;
            storeCheckPlan.PlanType = planType;
            storeCheckPlan.AuditCheckFormIsNecessary = auditCheckFormIsNecessary;
            storeCheckPlan.WorkflowKey = workflowKey;
            storeCheckPlan.ScheduleDisplay = scheduleDisplay;
            // Every edit returns the plan to Pendding and queues a status-changed event even when
            // it was already Pendding; a stopped plan therefore has to be published again.
            storeCheckPlan.SetStatus(StoreCheckPlanStatus.Pendding);
            // A non-null stamp makes the save check the caller's version.
            storeCheckPlan.SetConcurrencyStampIfNotNull(concurrencyStamp);
            // Rooms that are no longer listed are removed first, then the new ones are added.
            // AddItem skips rooms that are already bound. A null roomIds keeps the bound rooms.
            roomIds ??= storeCheckPlan.Items.Select(x => x.RoomId).ToList();
            // Example: with rooms {A, B} bound and roomIds {B, C}, A is removed, B stays and C is
            // added.
            storeCheckPlan.Items.RemoveAll(x => !roomIds.Contains(x.RoomId));
            roomIds.ForEach(x =>
            {
                storeCheckPlan.AddItem(x);
            });


            return await _storeCheckPlanRepository.UpdateAsync(storeCheckPlan);
        }

        /// <summary>
        /// Runs load, status change, job creation and save in one unit of work; SetStatus runs
        /// before the jobs are created, and the plan is saved after them.
        /// </summary>
        [UnitOfWork]
        public async Task PublishAsync(Guid planId)
        {
            var entity = await _storeCheckPlanRepository.GetAsync(planId);
            if (entity.Status != StoreCheckPlanStatus.Pendding && entity.Status != StoreCheckPlanStatus.Stop)
            {
                // A plan that is already Runing or Completed is left as it is, without an error.
                return;
            }
            entity.SetStatus(StoreCheckPlanStatus.Runing);
            await CreateTaskByOnTimePlan(entity);
            await _storeCheckPlanRepository.UpdateAsync(entity);
        }

        /// <summary>
        /// Any plan can be stopped whatever its status; with cancellAllJob only its Running jobs
        /// are cancelled, and Auditing or finished jobs are kept.
        /// </summary>
        [UnitOfWork]
        public async Task StopAsync(Guid id, bool cancellAllJob = false)
        {
            var entity = await _storeCheckPlanRepository.GetAsync(id);
            entity.SetStatus(StoreCheckPlanStatus.Stop);
            if (cancellAllJob)
            {
                await _storeCheckJobManager.CancelByPlanAsync(id);
            }
            await _storeCheckPlanRepository.UpdateAsync(entity);
        }
    }
}
