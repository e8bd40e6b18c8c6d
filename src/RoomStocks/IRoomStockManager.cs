/*
 * Domain service contract for room stock: CalculateAsync returns one RoomStock for a room,
 * optionally narrowed by area and product, while CalculateAllAsync takes no room id and returns
 * nothing.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.RoomStocks;

public interface IRoomStockManager : IDomainService, ITransientDependency
{
    Task<RoomStock> CalculateAsync(Guid roomId, Guid? roomAreaId = null, Guid? productId = null);

    Task CalculateAllAsync(Guid? productId = null);
}
