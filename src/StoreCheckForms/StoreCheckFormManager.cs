/*
 * Builds, stores and audits store check forms and ties them to check jobs. Create only builds a
 * form in memory. CreateAsync and UpdateAsync move a linked job to 已提交 when the form is 审批中, then
 * save the form at once. CreateByJobAsync and CreateCheckFormsByRoomAsync treat a form as a
 * template: each generated form is a header copy given a batch number, the template's items and a
 * page of the room's products, optionally split into several forms by a tenant setting. Batch
 * numbers come from counting forms created since the start of the current day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.Settings;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using JetBrains.Annotations;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;
using Volo.Abp.SettingManagement;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    public class StoreCheckFormManager : DomainService, IStoreCheckFormManager
    {
        private readonly IStoreCheckFormRepository _storeCheckFormRepository;
        private readonly IStoreCheckJobRepository _storeCheckJobRepository;
        private readonly IProductRepository _productRepository;
        private readonly ISettingManager _settingManager;

        public StoreCheckFormManager(
            ISettingManager settingManager,
            IStoreCheckFormRepository storeCheckFormRepository,
            IStoreCheckJobRepository storeCheckJobRepository,
            IProductRepository productRepository)
        {
            _settingManager = settingManager;
            _storeCheckFormRepository = storeCheckFormRepository;
            _storeCheckJobRepository = storeCheckJobRepository;
            _productRepository = productRepository;
        }

        /// <summary>
        /// Builds the form in memory only; nothing is saved. A blank title becomes one naming
        /// userName, and isDraft chooses 待提交 (true, the default) or 审批中.
        /// </summary>
        public StoreCheckForm Create(
            Guid roomId,
            Guid userId,
            [CanBeNull] string userName,
            Guid? planId = null,
            Guid? jobId = null,
            bool isDraft = true,
            [CanBeNull] string remark = null,
            string title = null,
            DateTime? checkBegin = null,
            DateTime? checkEnd = null)
        {
            if (title.IsNullOrWhiteSpace())
            {
                title = $"【{userName}】发起的盘点单";
            }

            return new StoreCheckForm(
                GuidGenerator.Create(),
                roomId,
                userId,
                userName,
                planId,
                jobId,
                isDraft ? StoreCheckFormStatus.待提交 : StoreCheckFormStatus.审批中,
                remark,
                title,
                checkBegin,
                checkEnd
            );
        }

        public async Task<StoreCheckForm> CreateAsync(StoreCheckForm entity)
        {
            // Only a blank batch is filled, so a caller-supplied batch is kept.
            if (entity.Batch.IsNullOrWhiteSpace()) entity.Batch = await GetNextBatchAsync().ConfigureAwait(false);

            // The job is updated before the form is inserted, and both calls ask the repository to
            // save immediately.
            await UpdateCheckJobStatusExecuting(entity).ConfigureAwait(false);
            return await _storeCheckFormRepository.InsertAsync(entity, true).ConfigureAwait(false);
        }

        private async Task UpdateCheckJobStatusExecuting(StoreCheckForm entity)
        {
            // Only a form in 审批中 with a JobId touches the job. A missing job is skipped without
            // error, and drafts leave the job unchanged.
            if (entity.Status == StoreCheckFormStatus.审批中 && entity.JobId != null)
            {
                var job = await _storeCheckJobRepository.FindAsync(entity.JobId.Value).ConfigureAwait(false);
                if (job != null)
                {
                    job.Status = StoreCheckJobStatus.已提交;
                    await _storeCheckJobRepository.UpdateAsync(job, true).ConfigureAwait(false);
                }
            }
        }

        public async Task<StoreCheckForm> UpdateAsync(StoreCheckForm entity)
        {
            await UpdateCheckJobStatusExecuting(entity).ConfigureAwait(false);
            return await _storeCheckFormRepository.UpdateAsync(entity, true).ConfigureAwait(false);
        }

        public async Task AuditAsync(Guid id, Guid userId, ProcessInstanceResult result, string remark = null)
        {
            var entity = await _storeCheckFormRepository.FindAsync(id).ConfigureAwait(false);
            // A missing form, or one not in 审批中, is ignored silently, so repeating an audit after
            // the first one changes nothing.
            if (entity != null && entity.Status == StoreCheckFormStatus.审批中)
            {
                entity.Audit(result);

                // Guid.Empty is treated as no user, so LastModifierId is not set by hand.
                if (userId != Guid.Empty)
                {
                    entity.LastModifierId = userId;
                }

                await _storeCheckFormRepository.UpdateAsync(entity, true).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reserves num consecutive batch numbers from a single count. For example, 5 forms created
        /// today and num 3 give suffixes 0006, 0007 and 0008, while num 0 returns an empty list.
        /// Nothing is stored, so two calls before any insert return the same values.
        /// </summary>
        public async Task<List<string>> GetNextBatchsAsync(int num = 1)
        {
            var queryable = await _storeCheckFormRepository.GetQueryableAsync().ConfigureAwait(false);
            var total = await AsyncExecuter
                .CountAsync(queryable.Where(x => x.CreationTime >= Clock.Now.Date))
                .ConfigureAwait(false);
            var result = new List<string>();
            for (var i = 0; i < num; i++)
            {
                // D4 pads to four digits but does not cap, so a count past 9999 gives five digits.
                var nextBatch = $"C{Clock.Now:yyyyMMdd}{++total:D4}";
                result.Add(nextBatch);
            }

            return result;
        }

        public async Task<string> GetNextBatchAsync()
        {
            var queryable = await _storeCheckFormRepository.GetQueryableAsync().ConfigureAwait(false);
            var total = await AsyncExecuter
                .CountAsync(queryable.Where(x => x.CreationTime >= Clock.Now.Date))
                .ConfigureAwait(false);
            // Same rule for a single value: 3 forms created today give C, the eight date digits,
            // then 0004.
            return $"C{Clock.Now:yyyyMMdd}{total + 1:D4}";
        }

        public async Task<StoreCheckForm> CreateByJobAsync(Guid jobId)
        {
            var item = await _storeCheckJobRepository.FindAsync(jobId).ConfigureAwait(false);
            // Returns null instead of throwing when the job does not exist.
            return item == null ? null : await CreateByJobAsync(item).ConfigureAwait(false);
        }

        public async Task<StoreCheckForm> CreateByJobAsync(StoreCheckJob job)
        {
            // Template for the generated forms: no user (Guid.Empty and an empty name), draft
            // status, the job's room, plan and date range, a fixed remark and a timestamped title.
            var storeCheckForm = Create(job.RoomId,
                Guid.Empty,
                string.Empty,
                job.PlanId,
                job.Id,
                true,
                "盘点任务自动创建盘点单",
                $"自动创建盘点单【{Clock.Now:yyyy-MM-dd HH:mm}】",
                job.DateBegin,
                job.DateEnd);
            // Copy carries TenantId, so the forms built from this template get the job's tenant.
            storeCheckForm.TenantId = job.TenantId;
            // Throws UserFriendlyException when the room has no products, before the job status is
            // touched.
            var entities = await CreateCheckFormsByRoomAsync(job.RoomId, storeCheckForm).ConfigureAwait(false);
            // With splitting on, several forms are inserted but only the first is returned.
            storeCheckForm = entities.FirstOrDefault();
            job.Status = StoreCheckJobStatus.已提交;
            // autoSave is false, as in the forms' inserts, so the job and the forms are written
            // together when the unit of work saves.
            await _storeCheckJobRepository.UpdateAsync(job, false).ConfigureAwait(false);
            return storeCheckForm;
        }

        public async Task<List<StoreCheckForm>> CreateCheckFormsByRoomAsync(
            Guid roomId,
            StoreCheckForm storeCheckForm)
        {
            var entities = new List<StoreCheckForm>();

            // 获取最大处理数量
            var totalCount = await _productRepository.GetCountInRoomAsync(roomId).ConfigureAwait(false);
            if (totalCount == 0)
            {
                throw new UserFriendlyException("该仓库没有产品,无法创建盘点单");
            }

            var autoSplitCheckForms =
                await _settingManager.GetOrNullForCurrentTenantAsync(
                    "SparePartManagement.CheckForms.AutoSplitCheckForms").ConfigureAwait(false);
            // A missing setting counts as False; a stored value that is not a boolean string makes
            // Convert.ToBoolean throw FormatException.
            if (Convert.ToBoolean(autoSplitCheckForms ?? "False"))
            {
                // 按自动拆分单据方式执行
                var splitCheckFormsCount =
                    await _settingManager.GetOrNullForCurrentTenantAsync(
                            "SparePartManagement.CheckForms.AutoSplitCheckFormsBaseCount")
                        .ConfigureAwait(false);
                // Falls back to the default base count when the setting is missing.
                var baseCount = Convert.ToInt32(splitCheckFormsCount ?? SparePartManagementSettings.CheckForms.DefaultAutoSplitCheckFormsBaseCount);
                // The number of forms is the ceiling of total / base. For example, 250 products
                // with base 100 give 3 forms at skips 0, 100 and 200, and the last one holds 50.
                var count = Math.Ceiling((decimal)totalCount / baseCount);
                // All batch numbers are reserved in one call because the new forms are not saved
                // yet, so counting per form would give them the same number.
                var batchs = await GetNextBatchsAsync((int)count).ConfigureAwait(false);
                for (var i = 0; i < count; i++)
                {
                    var skipCount = i * baseCount;
                    // Later passes get a header copy of the template; since Copy drops items, only
                    // the first form receives the template's items.
                    var entity = await CreateCheckFormByRoom(batchs[i], i == 0 ? storeCheckForm : storeCheckForm.Copy(GuidGenerator.Create()), roomId, baseCount, skipCount)
                        .ConfigureAwait(false);
                    entities.Add(entity);
                }
            }
            else
            {
                // Without splitting, one form takes every product in the room, and a null batch
                // makes CreateCheckFormByRoom fetch the next one.
                storeCheckForm =
                    await CreateCheckFormByRoom(null, storeCheckForm, roomId, totalCount).ConfigureAwait(false);
                entities.Add(storeCheckForm);
            }

            return entities;
        }

        private async Task<StoreCheckForm> CreateCheckFormByRoom(
            string batch,
            StoreCheckForm storeCheckForm,
            Guid roomId,
            int maxResultCount,
            int skipCount = 0)
        {
            // The template itself is never inserted. The saved form is a fresh header copy, so its
            // Id differs from the template's.
            var entity = storeCheckForm.Copy(GuidGenerator.Create());
            entity.Batch = batch.IsNullOrWhiteSpace() ? await GetNextBatchAsync().ConfigureAwait(false) : batch;
            // Each template item is copied with a new Id and with CopyFrom set to the source
            // item's Id.
            foreach (var item in storeCheckForm.Items)
            {
                var newItem = item.Copy(GuidGenerator.Create());
                entity.Items.Add(newItem);
            }

            // This second pass runs after all copies exist, so a parent listed after its child can
            // still be found. Each copied child's ParentId is rewritten from the template parent's
            // Id to the copied parent's Id by matching CopyFrom.
            foreach (var item in storeCheckForm.Items)
            {
                if (item.ParentId != null)
                {
                    var itemInForm = entity.Items.FirstOrDefault(x => x.CopyFrom == item.Id);
                    var parentItemInForm = entity.Items.FirstOrDefault(x => x.CopyFrom == item.ParentId);
                    itemInForm.SetParentId(parentItemInForm.Id);
                }
            }

            // Pages through the room's products with skip and max, so each split form takes its
            // own slice.
            var products =
                await _productRepository.GetListInRoomAsync(roomId, maxResultCount: maxResultCount,
                    skipCount: skipCount).ConfigureAwait(false);
            for (var i = 0; i < products.Count; i++)
            {
                var product = products[i];
                // The position in the page becomes the entry's Sort, starting at 0 in each form.
                entity.AddProduct(product.Id, i);
            }


            // With autoSave false, the insert is written when the unit of work saves.
            return await _storeCheckFormRepository.InsertAsync(entity, false).ConfigureAwait(false);
        }


        /// <summary>
        /// Sets Id by reflection through any setter, non-public ones included. An entity without an
        /// Id property or without a setter is left unchanged.
        /// </summary>
        protected virtual void TryToSetId<TEntity, TKey>([NotNull] TEntity entity, TKey id)
            where TEntity : class, IEntity<TKey>
        {
            var idProperty = entity.GetType().GetProperty("Id");
            if (idProperty == null || idProperty.GetSetMethod(true) == null)
            {
                return;
            }

            idProperty.SetValue(entity, id);
        }
    }
}
