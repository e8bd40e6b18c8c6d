/*
 * Repository contract for RoomStock rows keyed by room and optionally by area, product or both.
 * There is one Find method per combination of keys, and each may return null. GetListAsync instead
 * takes area and product as optional filters and returns a list.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.RoomStocks;

public interface IRoomStockRepository : IRepository<RoomStock, Guid>
{
    /// <summary>
    /// Takes no room argument and returns a single decimal.
    /// </summary>
    Task<decimal> GetStockForAllRoomAsync(
        CancellationToken cancellationToken = default);

    Task<RoomStock?> FindRoomStockAsync(
        Guid roomId,
        CancellationToken cancellationToken = default);

    Task<RoomStock?> FindRoomAreaStockAsync(
        Guid roomId,
        Guid roomAreaId,
        CancellationToken cancellationToken = default);

    Task<RoomStock?> FindRoomProductStockAsync(
        Guid roomId,
        Guid productId,
        CancellationToken cancellationToken = default);

    Task<RoomStock?> FindRoomAreaProductStockAsync(
        Guid roomId,
        Guid roomAreaId,
        Guid productId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// roomId is required here, while roomAreaId and productId default to null.
    /// </summary>
    Task<List<RoomStock>> GetListAsync(
        Guid roomId,
        Guid? roomAreaId = null,
        Guid? productId = null,
        CancellationToken cancellationToken = default);
}
