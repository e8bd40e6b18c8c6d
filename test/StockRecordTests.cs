/*
 * Checks the stock bookkeeping that follows products and store forms. A new product gets a zero
 * stock record. A receipt and an issue update both the stock record and the product's current
 * stock. Each SKU change leaves a snapshot of the quantity before and after.
 */
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductStocks;
using Jalrinix.SparePartManagement.StoreForms;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StockRecordTests : SparePartManagementTestBase
{
    [Fact]
    public async Task A_new_product_gets_a_zero_stock_record_from_its_background_job()
    {
        var product = await CreateProductAsync();

        // The record is expected to exist as soon as CreateProductAsync returns.
        var stock = await GetRequiredService<IProductStockRepository>().FindByProductIdAsync(product.Id);

        Assert.Equal((0m, 0m, 0m), (stock.TotalQuantity, stock.AvailableQuantity, stock.LockedQuantity));
    }

    [Fact]
    public async Task The_stock_record_and_current_stock_follow_the_store_forms()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();

        var line = await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 10, shelf.Id);
        // The issue draws from the SKU that the receipt created: 10 - 3 = 7.
        await RunStoreFormAsync(StoreFormType.Take, product.Id, room.Id, 3, shelf.Id, line.ProductSkuId);

        var stock = await GetRequiredService<IProductStockRepository>().FindByProductIdAsync(product.Id);
        Assert.Equal((7m, 7m), (stock.TotalQuantity, stock.AvailableQuantity));
        Assert.Equal(7, (await GetRequiredService<IProductRepository>().GetAsync(product.Id)).CurrentStock);
    }

    [Fact]
    public async Task Every_sku_stock_change_leaves_one_snapshot()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();

        var receipt = await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 10, shelf.Id);
        var issue = await RunStoreFormAsync(StoreFormType.Take, product.Id, room.Id, 3, shelf.Id, receipt.ProductSkuId);

        // Both snapshots may share a creation time. Ordering on AfterNum == 7 as a tiebreak puts
        // false before true, which keeps the receipt's snapshot first.
        var snapshots = (await GetRequiredService<IRepository<StoreFormProductSkuSnapshoot, Guid>>().GetListAsync())
            .OrderBy(x => x.CreationTime).ThenBy(x => x.AfterNum == 7).ToList();
        // The receipt takes the SKU from 0 to 10, and the issue takes it from 10 to 7.
        Assert.Equal(new[] { (receipt.Id, 0m, 10m), (issue.Id, 10m, 7m) },
            snapshots.Select(x => (x.StoreFormItemId, x.BeforeNum, x.AfterNum)));
        Assert.All(snapshots, x => Assert.Equal((receipt.ProductSkuId!.Value, product.Id), (x.ProductSkuId, x.ProductId)));
    }
}
