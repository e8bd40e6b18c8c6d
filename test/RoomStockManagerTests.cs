/*
 * Checks how the room stock manager derives totals from product SKUs. It keeps one row per room,
 * per room and product, per shelf, and per shelf and product. When a product's SKUs change,
 * recalculation updates those rows in place.
 */
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.RoomStocks;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class RoomStockManagerTests : SparePartManagementTestBase
{
    private Task AddSkuAsync(Guid productId, Guid roomId, decimal num, Guid? shelfId = null) =>
        GetRequiredService<IProductSkuRepository>().InsertAsync(new ProductSku(Guid.Empty, productId, roomId, num, shelfId: shelfId));

    [Fact]
    public async Task Recalculating_after_a_change_updates_the_one_row_of_each_scope()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = Guid.NewGuid();
        await AddSkuAsync(product, room.Id, 4, shelf.Id);
        await AddSkuAsync(product, room.Id, 2);
        var manager = GetRequiredService<IRoomStockManager>();
        // The first run creates the rows. The second run, after more stock arrives, must update
        // them, leaving four rows rather than eight.
        await manager.CalculateAllAsync(product);

        await AddSkuAsync(product, room.Id, 3, shelf.Id);
        // A different product on the same shelf raises the room and shelf totals. It gets no
        // product rows of its own because only product is recalculated.
        await AddSkuAsync(Guid.NewGuid(), room.Id, 5, shelf.Id);
        await manager.CalculateAllAsync(product);

        var rows = await GetRequiredService<IRoomStockRepository>().GetListAsync(room.Id);
        // Worked totals: room 4 + 2 + 3 + 5 = 14; room and product 4 + 2 + 3 = 9; shelf 4 + 3 + 5
        // = 12; shelf and product 4 + 3 = 7. The sequence comparison also fixes the order of the
        // listed rows.
        Assert.Equal(new[] { ((Guid?)null, (Guid?)null, 14m), (null, product, 9m), (shelf.Id, null, 12m), (shelf.Id, product, 7m) },
            rows.Select(x => (x.RoomAreaId, x.ProductId, x.TotalQuantity)));
    }

    [Fact]
    public async Task Without_a_product_every_room_and_shelf_is_totalled_and_no_product_row_is_made()
    {
        var (main, shelfA) = await CreateRoomAsync("S01");
        var shelfB = await GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(new StoreRoomArea(Guid.NewGuid(), main.Id, "S01-B"));
        var (spare, spareShelf) = await CreateRoomAsync("S02");
        var product = Guid.NewGuid();
        await AddSkuAsync(product, main.Id, 4, shelfA.Id);
        await AddSkuAsync(product, main.Id, 6, shelfB.Id);
        await AddSkuAsync(product, spare.Id, 1);

        // With no product given, every room and every shelf is totalled.
        await GetRequiredService<IRoomStockManager>().CalculateAllAsync();

        var repository = GetRequiredService<IRoomStockRepository>();
        // The main room holds 4 + 6 = 10, split as 4 and 6 across its two shelves.
        Assert.Equal(new[] { 10m, 4m, 6m }, new[]
        {
            (await repository.FindRoomStockAsync(main.Id))!.TotalQuantity,
            (await repository.FindRoomAreaStockAsync(main.Id, shelfA.Id))!.TotalQuantity,
            (await repository.FindRoomAreaStockAsync(main.Id, shelfB.Id))!.TotalQuantity,
        });
        // The spare room's only SKU has no shelf, so its shelf still gets a row, with 0.
        Assert.Equal(new[] { ((Guid?)null, 1m), (spareShelf.Id, 0m) },
            (await repository.GetListAsync(spare.Id)).Select(x => (x.RoomAreaId, x.TotalQuantity)));
        // No per-product rows are made in this mode.
        Assert.DoesNotContain(await repository.GetListAsync(), x => x.ProductId != null);
    }
}
