/*
 * Checks each lookup of the room stock repository. The totals come from the manager, computed for
 * one product across two rooms; the first room's shelf also holds another product.
 */
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.RoomStocks;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class RoomStockRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_each_scope_computed_by_the_manager()
    {
        var repository = GetRequiredService<IRoomStockRepository>();
        var skus = GetRequiredService<IProductSkuRepository>();
        var rooms = GetRequiredService<IStoreRoomRepository>();
        var room = await rooms.InsertAsync(new StoreRoom(Guid.NewGuid(), "main", "S01", true, null));
        var other = await rooms.InsertAsync(new StoreRoom(Guid.NewGuid(), "other", "S02", true, null));
        var shelf = await GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(new StoreRoomArea(Guid.NewGuid(), room.Id, "A"));
        var product = Guid.NewGuid();
        await skus.InsertAsync(new ProductSku(Guid.Empty, product, room.Id, 4, shelfId: shelf.Id));
        await skus.InsertAsync(new ProductSku(Guid.Empty, product, room.Id, 2));
        await skus.InsertAsync(new ProductSku(Guid.Empty, Guid.NewGuid(), room.Id, 5, shelfId: shelf.Id));
        await skus.InsertAsync(new ProductSku(Guid.Empty, product, other.Id, 1));

        await GetRequiredService<IRoomStockManager>().CalculateAllAsync(product);

        // The room total is 4 + 2 + 5 = 11; the 1 in the other room is excluded.
        Assert.Equal(11, (await repository.FindRoomStockAsync(room.Id))!.TotalQuantity);
        // The shelf total is 4 + 5 = 9.
        Assert.Equal(9, (await repository.FindRoomAreaStockAsync(room.Id, shelf.Id))!.TotalQuantity);
        // Room and product: 4 + 2 = 6.
        Assert.Equal(6, (await repository.FindRoomProductStockAsync(room.Id, product))!.TotalQuantity);
        Assert.Equal(4, (await repository.FindRoomAreaProductStockAsync(room.Id, shelf.Id, product))!.TotalQuantity);
        // The shelf belongs to the first room, so no row exists for it under the other room.
        Assert.Null(await repository.FindRoomAreaStockAsync(other.Id, shelf.Id));
        // All rooms together: 11 + 1 = 12.
        Assert.Equal(12, await repository.GetStockForAllRoomAsync());
        // The room has four rows: room, room and product, shelf, and shelf and product. The
        // product filter keeps the two product rows.
        Assert.Equal(4, (await repository.GetListAsync(room.Id)).Count);
        Assert.Equal(2, (await repository.GetListAsync(room.Id, productId: product)).Count);
    }
}
