/*
 * Queries inventory movement records in memory. GetListAsync and GetCountAsync pass the same
 * arguments to ApplyFilter, which chains one optional condition per argument, so a count always
 * matches the list it pages; the list then sorts with Dynamic LINQ and pages with PageBy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Inventories;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class InventoryRepository : MemoryDbRepository<Inventory, Guid>, IInventoryRepository, ITransientDependency
    {
        public virtual async Task<List<Inventory>> GetListAsync(
            string filterText = null,
            Guid? productId = null,
            InventoryOperate? operateType = null,
            decimal? numMin = null,
            decimal? numMax = null,
            string batch = null,
            bool? isAccounOf = null,
            string operatorName = null,
            Guid? operatorId = null,
            DateTime? operationTimeMin = null,
            DateTime? operationTimeMax = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, productId, operateType, numMin, numMax, batch,
                isAccounOf, operatorName, operatorId, operationTimeMin, operationTimeMax);
            // Without a sorting, newest operations come first, and records with equal
            // OperationTime fall back to newest CreationTime. A caller's sorting replaces both
            // keys.
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? $"{nameof(Inventory.OperationTime)} desc, {nameof(Inventory.CreationTime)} desc" : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountAsync(
            string filterText = null,
            Guid? productId = null,
            InventoryOperate? operateType = null,
            decimal? numMin = null,
            decimal? numMax = null,
            string batch = null,
            bool? isAccounOf = null,
            string operatorName = null,
            Guid? operatorId = null,
            DateTime? operationTimeMin = null,
            DateTime? operationTimeMax = null,
            CancellationToken cancellationToken = default)
        {
            // LongCount over the filtered set, ignoring paging, so it gives the total behind the
            // pages of GetListAsync.
            return ApplyFilter(await GetQueryableAsync(), filterText, productId, operateType, numMin, numMax, batch,
                isAccounOf, operatorName, operatorId, operationTimeMin, operationTimeMax).LongCount();
        }

        protected virtual IQueryable<Inventory> ApplyFilter(
            IQueryable<Inventory> query,
            string filterText,
            Guid? productId,
            InventoryOperate? operateType,
            decimal? numMin,
            decimal? numMax,
            string batch,
            bool? isAccounOf,
            string operatorName,
            Guid? operatorId,
            DateTime? operationTimeMin,
            DateTime? operationTimeMax)
        {
            // Every condition is skipped when its argument is null or blank, and the rest are
            // ANDed. filterText matches a substring of Batch or OperatorName, while batch and
            // operatorName each test their own field; Contains here is ordinal, so matching is
            // case-sensitive. The Num and OperationTime bounds are inclusive: numMin 5 with numMax
            // 10 keeps 5, 7.5 and 10 but not 10.01. operateType compares values, so StoreIn finds
            // records stored as INSTORE.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => (e.Batch != null && e.Batch.Contains(filterText))
                    || (e.OperatorName != null && e.OperatorName.Contains(filterText)))
                .WhereIf(productId.HasValue, e => e.ProductId == productId)
                .WhereIf(operateType.HasValue, e => e.OperateType == operateType)
                .WhereIf(numMin.HasValue, e => e.Num >= numMin!.Value)
                .WhereIf(numMax.HasValue, e => e.Num <= numMax!.Value)
                .WhereIf(!string.IsNullOrWhiteSpace(batch), e => e.Batch != null && e.Batch.Contains(batch))
                .WhereIf(isAccounOf.HasValue, e => e.IsAccounOf == isAccounOf)
                .WhereIf(!string.IsNullOrWhiteSpace(operatorName), e => e.OperatorName != null && e.OperatorName.Contains(operatorName))
                .WhereIf(operatorId.HasValue, e => e.OperatorId == operatorId)
                .WhereIf(operationTimeMin.HasValue, e => e.OperationTime >= operationTimeMin!.Value)
                .WhereIf(operationTimeMax.HasValue, e => e.OperationTime <= operationTimeMax!.Value);
        }
    }
}
