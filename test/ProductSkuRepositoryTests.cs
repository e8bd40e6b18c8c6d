/*
 * Seeds SKUs of one product on one shelf, plus a SKU of another product, and checks the
 * repository's filtered paging with navigation loading, date-range and empty-stock counts, the
 * product sum, and the lookup by product list, room and shelf.
 */
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductSkuRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_sums_and_fills_skus()
    {
        var repository = GetRequiredService<IProductSkuRepository>();
        var product = await GetRequiredService<IProductRepository>().InsertAsync(new Product(Guid.NewGuid(), "bearing"));
        var room = await GetRequiredService<IStoreRoomRepository>().InsertAsync(new StoreRoom(Guid.NewGuid(), "main", "S01", true, null));
        var shelf = await GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(new StoreRoomArea(Guid.NewGuid(), room.Id, "A"));
        var day = new DateTime(2026, 1, 1);
        // Four SKUs: 4 on the first day, 0 on the next day, 7 with no date, and 9 belonging to
        // another product.
        await repository.InsertAsync(new ProductSku(Guid.Empty, product.Id, room.Id, 4, day, shelf.Id));
        await repository.InsertAsync(new ProductSku(Guid.Empty, product.Id, room.Id, 0, day.AddDays(1), shelf.Id));
        await repository.InsertAsync(new ProductSku(Guid.Empty, product.Id, room.Id, 7, null, shelf.Id));
        await repository.InsertAsync(new ProductSku(Guid.Empty, Guid.NewGuid(), room.Id, 9, day, shelf.Id));

        // ignoreEmpty drops the 0 SKU. Num desc with a page size of one keeps the 7, and
        // includeDetails loads product, room and area.
        var page = await repository.GetListAsync(productId: product.Id, ignoreEmpty: true, sorting: "Num desc", maxResultCount: 1, includeDetails: true);

        var sku = Assert.Single(page);
        Assert.Equal(7, sku.Num);
        // Assert.Same requires the inserted product instance itself.
        Assert.Same(product, sku.Product);
        Assert.Equal("main", sku.Room.Name);
        Assert.Equal("A", sku.RoomArea.AreaName);
        // The non-empty SKUs of this product are 4 and 7.
        Assert.Equal(2, await repository.GetCountAsync(productId: product.Id, ignoreEmpty: true));
        // The range includes both ends and picks the 4 and the 0. The undated SKU falls outside
        // it.
        Assert.Equal(2, await repository.GetCountAsync(productId: product.Id, productionDateMin: day, productionDateMax: day.AddDays(1)));
        // Sums this product's SKUs: 4+0+7=11. The other product's 9 is left out.
        Assert.Equal(11, await repository.SumAsync(product.Id));
        Assert.Equal(7, Assert.Single(await repository.GetChildrenAsync(new List<Guid> { product.Id }, room.Id, shelf.Id)).Num);
    }
}
