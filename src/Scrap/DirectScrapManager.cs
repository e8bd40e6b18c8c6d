/*
 * Applies approval outcomes to direct scrap records and starts store-form generation once a scrap
 * has passed. AuditAsync and DirectPas both load the scrap, apply a result through
 * DirectScrap.Audit and save it immediately; only then do they call the form-generation core.
 * CreateScrapStoreForm wraps that core in its own new unit of work, while DirectPas calls the core
 * directly. GetById reads a scrap with the multi-tenant filter turned off.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Jalrinix.AbpFlowable.Flowables;

namespace Jalrinix.SparePartManagement.Scrap
{
    public partial class DirectScrapManager : DomainService, IDirectScrapManager
    {
        private readonly IRepository<DirectScrap> _repository;
        private readonly IRepository<DirectScrapItem> _itemRepository;

        private readonly IRepository<ProductSku> _productSkuRepository;
        private readonly IRepository<Product> _productRepistory;
        private readonly IRepository<StoreRoom> _storeRoomRepository;
        private readonly IRepository<StoreRoomArea> _storeRoomAreaRepository;
        private readonly IRepository<StoreForm> _storeFormRepository;
        private readonly IStoreFormManager _storeFormManager;
        private readonly IDataFilter _dataFilter;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public DirectScrapManager(
            IRepository<DirectScrap> repository,
            IRepository<DirectScrapItem> itemRepository,
            IRepository<ProductSku> productSkuRepository,
            IRepository<Product> productRepistory,
            IRepository<StoreRoom> storeRoomRepository,
            IRepository<StoreRoomArea> storeRoomAreaRepository,
            IRepository<StoreForm> storeFormRepository,
            IStoreFormManager storeFormManager
            , IDataFilter dataFilter
            , IUnitOfWorkManager unitOfWorkManager)
        {
            _repository = repository;
            _itemRepository = itemRepository;
            _productSkuRepository = productSkuRepository;
            _productRepistory = productRepistory;
            _storeRoomRepository = storeRoomRepository;
            _storeRoomAreaRepository = storeRoomAreaRepository;
            _storeFormRepository = storeFormRepository;
            _storeFormManager = storeFormManager;
            _dataFilter = dataFilter;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        /// 审核报废
        /// </summary>
        /// <param name="id"></param>
        /// <param name="result"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public async Task AuditAsync(Guid id, ProcessInstanceResult result, Guid? AuditedUserId, string remark = null)
        {
            // When no scrap matches, FindAsync yields null and the method does nothing, without
            // raising an error.
            var entity = await _repository.FindAsync(x => x.Id == id).ConfigureAwait(false);
            if (entity != null)
            {
                // Approving a scrap that is already Pass leaves previousStatus as Pass, so the
                // check below skips form creation.
                var previousStatus = entity.FlowStatus;
                entity.Audit(result);
                entity.AuditedUserId = AuditedUserId;
                // Passing true for autoSave flushes the new status at once, before form generation
                // starts in its own unit of work.
                await _repository.UpdateAsync(entity, true).ConfigureAwait(false);
                if (previousStatus != FlowStatus.Pass && entity.FlowStatus == FlowStatus.Pass)
                {
                    Logger.LogInformation("报废审核成功");
                    // Forms are generated only when this audit turns the scrap into Pass; NotPass
                    // or an unchanged status just persists the audit.
                    await CreateScrapStoreForm(entity.Id).ConfigureAwait(false);
                }
            }
        }



        /// <summary>
        /// 生成报废出入库单
        /// </summary>
        /// <param name="ScrapId"></param>
        /// <returns></returns>
        public async Task CreateScrapStoreForm(Guid ScrapId)
        {
            // Begin(true) asks for a new unit of work apart from any ambient one, so the forms
            // commit on CompleteAsync. If the core throws, CompleteAsync is skipped and the scope
            // is disposed without completing.
            using (var _scope = _unitOfWorkManager.Begin(true))
            {
                await CreateScrapStoreFormCore(ScrapId).ConfigureAwait(false);
                await _scope.CompleteAsync().ConfigureAwait(false);
            }
        }


        /// <summary>
        /// 通过id查询单个项目
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<DirectScrap> GetById(Guid id)
        {
            // Within this block the IMultiTenant filter is off, so a scrap of any tenant can be
            // returned. The filter comes back when the block ends.
            using (_dataFilter.Disable<IMultiTenant>())
            {
                return await _repository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Approves without a result or auditor from the caller, so AuditedUserId is left
        /// unchanged. It does not compare the earlier status, so forms are created even when the
        /// scrap was already Pass.
        /// </summary>
        public async Task DirectPas(Guid id)
        {
            var entity = await _repository.FindAsync(x => x.Id == id).ConfigureAwait(false);
            if (entity != null)
            {
                entity.Audit(ProcessInstanceResult.Approved);
                await _repository.UpdateAsync(entity, true).ConfigureAwait(false);
                if (entity.FlowStatus == FlowStatus.Pass)
                {
                    Logger.LogInformation("报废审核成功");
                    // Runs inside whatever unit of work is current, not a new one as
                    // CreateScrapStoreForm begins.
                    await CreateScrapStoreFormCore(entity.Id).ConfigureAwait(false);
                }
            }
        }

    }
}
