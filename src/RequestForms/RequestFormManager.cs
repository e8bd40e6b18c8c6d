/*
 * Domain service for request forms that applies audit results, builds batch numbers and carries
 * out stock moves. MoveAsync turns a move request in the AddedToStock state into two store forms,
 * both created through IStoreFormManager. The outbound form takes stock from the source rooms and
 * the inbound form puts it into the target rooms and shelves. MoveAsync then marks the request
 * completed. RequestFormStateChangedEventHandler calls MoveAsync automatically for flagged
 * requests.
 */
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.RequestFormItems;
using Jalrinix.SparePartManagement.StoreForms;
using JetBrains.Annotations;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.RequestForms
{
    public class RequestFormManager : DomainService, IRequestFormManager
    {
        private readonly IStoreFormManager _storeFormManager;
        private readonly IRequestFormRepository _requestFormRepository;
        public RequestFormManager(IStoreFormManager storeFormManager, 
            IRequestFormRepository requestFormRepository)
        {
            _storeFormManager = storeFormManager;
            _requestFormRepository = requestFormRepository;
        }
        [UnitOfWork]
        public virtual async Task AuditAsync(Guid id, ProcessInstanceResult result, [CanBeNull] string remark = null)
        {
            // An unknown id is ignored rather than thrown. The form applies the result itself
            // through Audit.
            var requestForm = await _requestFormRepository.FindAsync(id).ConfigureAwait(false);
            if(requestForm!=null)
            {
                requestForm.Audit(result);
                await _requestFormRepository.UpdateAsync(requestForm).ConfigureAwait(false);
            }
        }

        public async Task<string> GetNextBatchAsync(RequestFormType formType)
        {
           var query = await _requestFormRepository.GetQueryableAsync().ConfigureAwait(false);
           // Counts every form of any type created since midnight of the current clock day, so the
           // sequence is shared across form types.
           var count = await AsyncExecuter.CountAsync(query.Where(x => x.CreationTime >= Clock.Now.Date)).ConfigureAwait(false);

            // For example, 7 earlier forms today and a type whose value is 3 give "R", the date as
            // yyyyMMdd, "3" and "0008". Past 9999 the sequence grows to five digits.
            return $"R{Clock.Now:yyyyMMdd}{(int)formType}{count + 1:D4}";
        }

        [UnitOfWork]
        public async Task MoveAsync(RequestForm entity)
        {
            // Both guards return silently, so a call with the wrong form type or state does
            // nothing.
            if (entity.FormType != RequestFormType.MoveStore)
            {
                return;
            }
            if (entity.State != RequestFormState.AddedToStock)
            {
                return;
            }
            // Outbound is created before inbound. If either step throws, the state is not set to
            // Completed.
            await CreateOutStoreForm(entity).ConfigureAwait(false);
            await CreateInStoreForm(entity).ConfigureAwait(false);

            entity.SetState(RequestFormState.Completed);
        }
        private async Task CreateInStoreForm(RequestForm entity)
        {
            // The suffix -2 marks the inbound form and -1 the outbound form. Both share the
            // request's batch, requesting user, creation time and remark.
            var storeForm = new StoreForm(GuidGenerator.Create(),
                "移库入库单",
                entity.Batch + "-2", 
                StoreFormType.MoveStoreToIn, 
                entity.RequestUserId,
                entity.RequestUserName,
                entity.CreationTime, 
                entity.Remark);
            foreach (var item in entity.Items)
            {
                // Every item must have ToRoomId and ToShelfId set, because .Value on a null one
                // throws InvalidOperationException. No SKU is passed on the inbound side.
                var storeFormItem = new StoreFormItem(GuidGenerator.Create(),
                    storeForm.Id, 
                    item.ProductId, 
                    item.ToRoomId!.Value, 
                    item.Num,
                    0, 
                    null, 
                    item.ToShelfId!.Value,
                    item.Remark).SetAssetCodes(item.AssetCodes);
                storeForm.Items.Add(storeFormItem);
            }
            await _storeFormManager.CreateAsync(storeForm, insert: true).ConfigureAwait(false);
        }
        private async Task CreateOutStoreForm(RequestForm entity)
        {
            var storeForm = new StoreForm(GuidGenerator.Create(),
                "移库出库单",
                entity.Batch + "-1",
                StoreFormType.MoveStoreToOut,
                entity.RequestUserId,
                entity.RequestUserName,
                entity.CreationTime, 
                entity.Remark);
            foreach (var item in entity.Items)
            {
                // Takes stock from RoomId with the item's SKU and no shelf. RoomId must be set, or
                // .Value throws.
                var storeFormItem = new StoreFormItem(GuidGenerator.Create(),
                    storeForm.Id, 
                    item.ProductId, 
                    item.RoomId!.Value,
                    item.Num,
                    0,
                    item.ProductSkuId,
                    null,
                    item.Remark).SetAssetCodes(item.AssetCodes);

            storeForm.Items.Add(storeFormItem);
            }
            await _storeFormManager.CreateAsync(storeForm, insert: true).ConfigureAwait(false);
        }
    }
}
