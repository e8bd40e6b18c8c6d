/*
 * Recomputes stored RoomStock totals from the Num values of product SKU rows. CalculateAsync
 * chooses one of four levels from which of roomAreaId and productId are present: whole room, room
 * plus product, room plus area, or room plus area plus product. Each level finds its RoomStock
 * row, or inserts one with a zero total, then sums the matching SKU quantities, applies the sum,
 * and updates the row with autoSave. CalculateAllAsync walks every store room and each of its
 * areas inside one unit of work. It recomputes room and area totals, and it recomputes the
 * product-level totals only when a product id is given.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;
using Volo.Abp.Guids;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.RoomStocks
{
    /// <summary>
    ///     库房库存管理器
    /// </summary>
    public class RoomStockManager : DomainService, IRoomStockManager
    {
        private readonly IRoomStockRepository _roomStockRepository;
        private readonly ProductSkus.IProductSkuRepository _productSkuRepository;
        private readonly StoreRooms.IStoreRoomRepository _storeRoomRepository;
        private readonly StoreRoomAreas.IStoreRoomAreaRepository _storeRoomAreaRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public RoomStockManager(
            IRoomStockRepository roomStockRepository,
            ProductSkus.IProductSkuRepository productSkuRepository,
            StoreRooms.IStoreRoomRepository storeRoomRepository,
            StoreRoomAreas.IStoreRoomAreaRepository storeRoomAreaRepository,
            IUnitOfWorkManager unitOfWorkManager
            )
        {
            _roomStockRepository = roomStockRepository;
            _productSkuRepository = productSkuRepository;
            _storeRoomRepository = storeRoomRepository;
            _storeRoomAreaRepository = storeRoomAreaRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        ///     计算
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="roomAreaId"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<RoomStock> CalculateAsync(
            Guid roomId,
            Guid? roomAreaId = null,
            Guid? productId = null
            )
        {

            // 价算库房库存
            if (!roomAreaId.HasValue && !productId.HasValue)
            {
                // With neither id present, the total covers every SKU row in the room, across all
                // products and shelves.
                return await CalcuateRoomStockAsync(roomId)
                    .ConfigureAwait(false);
            }

            // 库房商品库存
            if (!roomAreaId.HasValue && productId.HasValue)
            {
                return await CalculateRoomProductStockAsync(roomId, productId.Value)
                    .ConfigureAwait(false);
            }

            // 货架物料库存
            if (roomAreaId.HasValue && productId.HasValue)
            {
                return await CalculateRoomAreaProductStockAsync(roomId, roomAreaId.Value, productId.Value)
                    .ConfigureAwait(false);
            }

            // 计算货架库存
            if (roomAreaId.HasValue && !productId.HasValue)
            {
                // HasValue has just been checked, so the helper's roomAreaId.Value does not throw
                // here.
                return await CalculateRoomAreaStockAsync(roomId, roomAreaId)
                    .ConfigureAwait(false);
            }

            return null;
        }

        private async Task<RoomStock> CalculateRoomAreaStockAsync(Guid roomId, Guid? roomAreaId)
        {
            // The queryable is only built here. It runs against the database when SumAsync
            // executes the filtered projection below.
            var getQueryableAsyncTask = _productSkuRepository.GetQueryableAsync()
                .ConfigureAwait(false);
            var query = await getQueryableAsyncTask;

            var searchTask = _roomStockRepository
                .FindRoomAreaStockAsync(roomId, roomAreaId.Value)
                .ConfigureAwait(false);
            var entity = await searchTask;

            if (entity == null)
            {
                // A missing area row starts with no product, a zero total and the current tenant
                // id. autoSave writes it before the sum is applied and the row is updated.
                entity = new RoomStock(
                    GuidGenerator.Create(),
                    roomId,
                    null,
                    roomAreaId,
                    decimal.Zero,
                    CurrentTenant.Id);
                var insert = _roomStockRepository.InsertAsync(entity, true)
                    .ConfigureAwait(false);
                await insert;
            }

            // SKU rows are matched to the area through ShelfId, and rows with no shelf are left
            // out. For example, SKUs in room R of (shelf A, Num 3), (shelf A, Num 2) and (no
            // shelf, Num 5) give area A a total of 5.
            var sumTask = AsyncExecuter.SumAsync(query
                        .Where(x => x.RoomId == roomId)
                        .Where(x => x.ShelfId.HasValue)
                        .Where(x => x.ShelfId == roomAreaId)
                        .Select(x => x.Num))
                .ConfigureAwait(false);
            var total = await sumTask;
            // The stored total is taken from this fresh sum, not adjusted by a difference.
            // UpdateAsync with autoSave then persists the row.
            entity.SetTotalQuantity(total);

            var updateTask = _roomStockRepository.UpdateAsync(entity, true)
                .ConfigureAwait(false);
            entity = await updateTask;

            return entity;
        }

        private async Task<RoomStock> CalculateRoomAreaProductStockAsync(Guid roomId, Guid roomAreaId, Guid productId)
        {
            var getQueryableAsyncTask = _productSkuRepository.GetQueryableAsync()
                .ConfigureAwait(false);
            var query = await getQueryableAsyncTask;

            var searchTask = _roomStockRepository
                .FindRoomAreaProductStockAsync(roomId, roomAreaId, productId)
                .ConfigureAwait(false);
            var entity = await searchTask;

            if (entity == null)
            {
                entity = new RoomStock(
                    GuidGenerator.Create(),
                    roomId,
                    productId,
                    roomAreaId,
                    decimal.Zero,
                    CurrentTenant.Id);
                var insert = _roomStockRepository.InsertAsync(entity, true)
                    .ConfigureAwait(false);
                await insert;
            }

            // Same as the area total, with the product as an extra filter. Only shelved SKU rows
            // of this product in this area count.
            var sumTask = AsyncExecuter.SumAsync(query
                        .Where(x => x.RoomId == roomId)
                        .Where(x => x.ShelfId.HasValue)
                        .Where(x => x.ShelfId == roomAreaId)
                        .Where(x => x.ProductId == productId)
                        .Select(x => x.Num))
                .ConfigureAwait(false);
            var total = await sumTask;
            entity.SetTotalQuantity(total);

            var updateTask = _roomStockRepository.UpdateAsync(entity, true)
                .ConfigureAwait(false);
            entity = await updateTask;

            return entity;
        }

        private async Task<RoomStock> CalculateRoomProductStockAsync(Guid roomId, Guid productId)
        {
            var getQueryableAsyncTask = _productSkuRepository.GetQueryableAsync()
                .ConfigureAwait(false);
            var query = await getQueryableAsyncTask;

            var searchTask = _roomStockRepository.FindRoomProductStockAsync(roomId, productId)
                .ConfigureAwait(false);
            var entity = await searchTask;
            if (entity == null)
            {
                entity = new RoomStock(
                    GuidGenerator.Create(),
                    roomId,
                    productId,
                    null,
                    decimal.Zero,
                    CurrentTenant.Id);
                var insert = _roomStockRepository.InsertAsync(entity, true)
                    .ConfigureAwait(false);
                await insert;
            }

            // No shelf filter is applied here, so unshelved rows count. Product P with SKUs (shelf
            // A, Num 3) and (no shelf, Num 5) in room R totals 8.
            var sumTask = AsyncExecuter.SumAsync(query
                        .Where(x => x.RoomId == roomId)
                        .Where(x => x.ProductId == productId)
                        .Select(x => x.Num))
                .ConfigureAwait(false);
            var total = await sumTask;
            entity.SetTotalQuantity(total);

            var updateTask = _roomStockRepository.UpdateAsync(entity, true)
                .ConfigureAwait(false);
            entity = await updateTask;

            return entity;
        }

        private async Task<RoomStock> CalcuateRoomStockAsync(Guid roomId)
        {
            var getQueryableAsyncTask = _productSkuRepository.GetQueryableAsync()
                .ConfigureAwait(false);
            var query = await getQueryableAsyncTask;

            var searchTask = _roomStockRepository.FindRoomStockAsync(roomId).ConfigureAwait(false);
            var entity = await searchTask;
            if (entity == null)
            {
                entity = new RoomStock(GuidGenerator.Create(),
                    roomId,
                    null,
                    null,
                    decimal.Zero,
                    CurrentTenant.Id);
                // This helper keeps the entity that InsertAsync returns. The other helpers keep
                // the instance they created.
                var insertTask = _roomStockRepository.InsertAsync(entity, true).ConfigureAwait(false);
                entity = await insertTask;
            }


            var sumTask = AsyncExecuter.SumAsync(query
                    .Where(x => x.RoomId == roomId)
                    .Select(x => x.Num))
                .ConfigureAwait(false);
            var total = await sumTask;
            entity.SetTotalQuantity(total);

            var updateTask = _roomStockRepository.UpdateAsync(entity, true)
                .ConfigureAwait(false);
            entity = await updateTask;

            return entity;
        }

        /// <summary>
        ///     计算全部库存
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public async Task CalculateAllAsync(Guid? productId = null)
        {
            // Every recalculation below runs in this one unit of work and is committed together at
            // CompleteAsync. If any step throws, CompleteAsync is skipped and the scope is
            // disposed without completing.
            using (var uow = _unitOfWorkManager.Begin())
            {
                // int.MaxValue is passed as the page size so that all rooms come back in a single
                // list.
                var searchRoomTask = _storeRoomRepository.GetListAsync(maxResultCount: int.MaxValue)
                    .ConfigureAwait(false);
                var rooms = await searchRoomTask;

                // For each room, the order is room total, then room-product total, then each area.
                // When productId is null, no product-level row is touched.
                foreach (var room in rooms)
                {
                    // 计算库房库存 
                    await CalculateAsync(room.Id).ConfigureAwait(false);

                    // 计算库房内商品库存
                    if (productId.HasValue)
                    {
                        await CalculateAsync(room.Id, null, productId).ConfigureAwait(false);
                    }

                    // Only areas belonging to the current room are loaded, so each area is
                    // recalculated against its own room id.
                    var searchAreaTask = _storeRoomAreaRepository.GetListAsync(x => x.RoomId == room.Id)
                        .ConfigureAwait(false);
                    var areas = await searchAreaTask;
                    foreach (var area in areas)
                    {
                        // 计算货架库存
                        await CalculateAsync(room.Id, area.Id).ConfigureAwait(false);

                        if (productId.HasValue)
                        {
                            // 计算货架内商品库存
                            await CalculateAsync(room.Id, area.Id, productId).ConfigureAwait(false);
                        }
                    }
                }

                // Commits all inserted and updated RoomStock rows from the loop at once.
                await uow.CompleteAsync().ConfigureAwait(false);
            }
        }
    }
}
