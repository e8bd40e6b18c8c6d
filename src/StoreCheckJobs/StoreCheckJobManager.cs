/*
 * Domain service that creates, updates, cancels and completes stock-check jobs through the job
 * repository. CreateAsync is idempotent per plan, room and start time, returning an existing job
 * unchanged, and links each newly inserted job to its plan through the business-link manager.
 * Cancelling leaves the status rules to StoreCheckJob.Cancel, while completing a job can also
 * close its single-run plan.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.BusinessLinking;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.Data;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.StoreCheckJobs
{
    public class StoreCheckJobManager : DomainService, IStoreCheckJobManager
    {
        private readonly IStoreCheckPlanRepository _storeCheckPlanRepository;
        private readonly IStoreCheckJobRepository _storeCheckJobRepository;
        private readonly IBusinessLinkManager _businessLinkManager;

        public StoreCheckJobManager(IStoreCheckPlanRepository storeCheckPlanRepository, IBusinessLinkManager businessLinkManager, IStoreCheckJobRepository storeCheckJobRepository)
        {
            _storeCheckPlanRepository = storeCheckPlanRepository;
            _businessLinkManager = businessLinkManager;
            _storeCheckJobRepository = storeCheckJobRepository;
        }
        /// <summary>
        /// Saves even when Cancel left the status unchanged, since the remark is always written;
        /// the true flag asks the repository to save at once.
        /// </summary>
        public async Task CancelAsync(StoreCheckJob job, string remark)
        {
            job.Cancel(remark);
            await _storeCheckJobRepository.UpdateAsync(job, true);
        }

        public async Task CancelByPlanAsync(Guid planId)
        {
            // Only Running jobs are loaded, so every job in the list does move to Cancel; jobs in
            // other states keep their remark untouched.
            var jobs = await _storeCheckJobRepository.GetListAsync(x => x.PlanId == planId && x.Status == StoreCheckJobStatus.Running);
            foreach (var job in jobs)
            {
                job.Cancel("计划停止，自动撤销");
            }
            await _storeCheckJobRepository.UpdateManyAsync(jobs);
        }

        public async Task<StoreCheckJob> CreateAsync(Guid planId, Guid roomId, DateTime dateBegin, DateTime dateEnd, string title = null, Guid? tenantId = null)
        {
            // Matches on plan, room and exact start time with details included, so publishing the
            // same plan again with the same DateBegin returns the stored job instead of inserting
            // a second one.
            var job = await _storeCheckJobRepository.FindAsync(
                x => x.PlanId == planId && x.RoomId == roomId && x.DateBegin == dateBegin,
                true);
            if (job == null)
            {
                var entity = new StoreCheckJob(
                    GuidGenerator.Create(),
                    planId,
                    roomId,
                    dateBegin,
                    dateEnd,
                    title,
                    tenantId);

                // Inserting raises the entity-created local event that
                // StoreCheckJobEntityCreatedLocalEventHandler handles.
                job = await _storeCheckJobRepository.InsertAsync(entity);
                await CreateBusinessLinkAsync(job);


            }
            return job;
        }

        /// <summary>
        /// Links the job to its plan by their ids as strings and their display names; when the plan
        /// is not found no link is made.
        /// </summary>
        private async Task CreateBusinessLinkAsync(StoreCheckJob job)
        {
            var plan = await _storeCheckPlanRepository.FindAsync(job.PlanId);
            if (plan != null)
            {
                await _businessLinkManager.CreateAsync(job.Id.ToString(), BusinessLinkBusinessType.StoreCheckJob, plan.Id.ToString(), BusinessLinkBusinessType.StoreCheckPlan, job.Title, plan.Name, null, job.TenantId);
            }

        }

        public async Task<StoreCheckJob> UpdateAsync(Guid id, Guid planId, Guid roomId, DateTime dateBegin, DateTime dateEnd, string concurrencyStamp = null)
        {
            // Only plan, room and dates are replaced; Title, Status and the business link stay as
            // they were. A non-null concurrency stamp makes the save check the caller's version.
            var job = await AsyncExecuter.FirstOrDefaultAsync<StoreCheckJob>((await _storeCheckJobRepository.GetQueryableAsync()).Where(x => x.Id == id));
            job.PlanId = planId;
            job.RoomId = roomId;
            job.DateBegin = dateBegin;
            job.DateEnd = dateEnd;
            job.SetConcurrencyStampIfNotNull(concurrencyStamp);
            return await _storeCheckJobRepository.UpdateAsync(job);
        }

        /// <summary>
        /// Marks a found job Completed whatever its current status; an unknown id does nothing.
        /// </summary>
        public async Task CompletAsync(Guid id)
        {
            var job = await _storeCheckJobRepository.FindAsync(id);
            if (job != null)
            {
                job.Status = StoreCheckJobStatus.Completed;
                await _storeCheckJobRepository.UpdateAsync(job);
                var plan = await _storeCheckPlanRepository.FindAsync(job.PlanId);
                // For a single-run plan that is still Runing, the plan is closed as soon as any
                // one of its jobs completes; SetStatus also queues the plan's status-changed
                // event.
                if (plan.PlanType == StoreCheckPlanType.Single && plan.Status == StoreCheckPlanStatus.Runing)
                {
                    plan.SetStatus(StoreCheckPlanStatus.Completed);
                    await _storeCheckPlanRepository.UpdateAsync(plan);
                }
            }

        }
    }
}
