/*
 * Checks the stock manager, which keeps one record per product with total, available and locked
 * quantities. Locking moves quantity from available to locked, and releasing moves it back.
 * Subtracting reduces total and available, and a check overwrites the total with a counted value.
 * Also covers refusals, rebuilding a record from SKUs and locks, and summing stock by category.
 */
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStockLocking;
using Jalrinix.SparePartManagement.ProductStocks;
using Volo.Abp;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductStockManagerTests : SparePartManagementTestBase
{
    private IProductStockManager Manager => GetRequiredService<IProductStockManager>();

    /// <summary>
    /// Returns the three stored quantities in the order the expected tuples use.
    /// </summary>
    private static (decimal Total, decimal Available, decimal Locked) Counts(ProductStock stock) =>
        (stock.TotalQuantity, stock.AvailableQuantity, stock.LockedQuantity);

    [Fact]
    public async Task A_product_gets_one_stock_record_however_often_it_is_created()
    {
        var product = Guid.NewGuid();

        var first = await Manager.CreateAsync(product, 5, 4, 1);
        // The product already has a record, so the first one is returned and these values are
        // ignored.
        var second = await Manager.CreateAsync(product, 9, 9);

        Assert.Equal((first.Id, (5m, 4m, 1m)), (second.Id, Counts(second)));
        Assert.Single(await GetRequiredService<IProductStockRepository>().GetListAsync(x => x.ProductId == product));
    }

    [Fact]
    public async Task Add_lock_release_subtract_and_check_move_the_stored_counts()
    {
        Guid product = Guid.NewGuid(), uncounted = Guid.NewGuid();

        Assert.Equal((10m, 10m, 0m), Counts(await Manager.AddAsync(product, 10)));
        // Locking 3 moves it from available to locked, and the total stays 10.
        Assert.Equal((10m, 7m, 3m), Counts(await Manager.LockAsync(product, 3)));
        Assert.Equal((10m, 8m, 2m), Counts(await Manager.ReleaseAsync(product, 1)));
        // Subtracting 4 takes from total and available (10→6, 8→4), and locked stays 2.
        Assert.Equal((6m, 4m, 2m), Counts(await Manager.SubtractAsync(product, 4)));
        // 5 exceeds the available 4 even though the total is 6. xUnit requires the thrown type to
        // be Exception itself.
        await Assert.ThrowsAsync<Exception>(() => Manager.SubtractAsync(product, 5));
        // A check sets the total to the counted 9, and available becomes 9-2=7.
        Assert.Equal((9m, 7m, 2m), Counts(await Manager.CheckAsync(product, 9)));
        // A product without a record gets one created with 4 total, 4 available and 0 locked.
        Assert.Equal((4m, 4m, 0m), Counts(await Manager.CheckAsync(uncounted, 4)));

        var stocks = GetRequiredService<IProductStockRepository>();
        Assert.Equal((9m, 7m, 2m), Counts(await stocks.FindByProductIdAsync(product)));
        Assert.Equal((4m, 4m, 0m), Counts(await stocks.FindByProductIdAsync(uncounted)));
    }

    [Fact]
    public async Task Locking_releasing_and_subtracting_beyond_the_stock_are_refused()
    {
        Guid product = Guid.NewGuid(), unknown = Guid.NewGuid();
        await Manager.CreateAsync(product, 5, 5);

        // A product with no stock record cannot be locked (error 00005).
        Assert.Equal("SparePartManagement:00005", (await Assert.ThrowsAsync<BusinessException>(() => Manager.LockAsync(unknown, 1))).Code);
        var tooMuch = await Assert.ThrowsAsync<BusinessException>(() => Manager.LockAsync(product, 6));
        // Locking 6 of 5 fails with error 00006, and the exception data reports the current stock
        // of 5.
        Assert.Equal(("SparePartManagement:00006", 5m), (tooMuch.Code, tooMuch.Data["CurrentStock"]));
        // Nothing is locked, so releasing 1 is refused.
        await Assert.ThrowsAsync<Exception>(() => Manager.ReleaseAsync(product, 1));
        await Assert.ThrowsAsync<Exception>(() => Manager.SubtractAsync(product, 6));
        // Release and subtract return null for a product without a record, and no record is
        // created.
        Assert.Null(await Manager.ReleaseAsync(unknown, 1));
        Assert.Null(await Manager.SubtractAsync(unknown, 1));

        var stocks = GetRequiredService<IProductStockRepository>();
        // The refused calls left the counts unchanged.
        Assert.Equal((5m, 5m, 0m), Counts(await stocks.FindByProductIdAsync(product)));
        Assert.Null(await stocks.FindByProductIdAsync(unknown));
    }

    [Fact]
    public async Task Recalculation_rebuilds_the_counts_from_the_skus_and_the_locks()
    {
        var (room, _) = await CreateRoomAsync();
        Guid product = Guid.NewGuid(), other = Guid.NewGuid(), form = Guid.NewGuid();
        var skus = GetRequiredService<IProductSkuRepository>();
        // The product's SKUs hold 4+6=10, and the other product's 7 must be ignored.
        await skus.InsertAsync(new ProductSku(Guid.Empty, product, room.Id, 4));
        await skus.InsertAsync(new ProductSku(Guid.Empty, product, room.Id, 6));
        await skus.InsertAsync(new ProductSku(Guid.Empty, other, room.Id, 7));
        var locks = GetRequiredService<IProductStockLockManager>();
        // The product is locked 3+2=5 across two forms, and the other product's 1 must be ignored.
        await locks.LockAsync(product, form, 3);
        await locks.LockAsync(product, Guid.NewGuid(), 2);
        await locks.LockAsync(other, form, 1);

        await Manager.RecalculateAsync(product);

        // Rebuilt from scratch: a total of 10, locked 5, and available 10-5=5.
        Assert.Equal((10m, 5m, 5m), Counts(await GetRequiredService<IProductStockRepository>().FindByProductIdAsync(product)));
    }

    [Fact]
    public async Task Stock_by_category_sums_the_current_stock_of_its_products()
    {
        Guid category = Guid.NewGuid();
        var products = GetRequiredService<IProductRepository>();
        // The category's products hold 3+4.5=7.5. The product in another category and the one
        // without a category are left out.
        await products.InsertAsync(new Product(Guid.NewGuid(), "pump", productCategoryId: category).SetCurrentStock(3));
        await products.InsertAsync(new Product(Guid.NewGuid(), "seal", productCategoryId: category).SetCurrentStock(4.5m));
        await products.InsertAsync(new Product(Guid.NewGuid(), "valve", productCategoryId: Guid.NewGuid()).SetCurrentStock(10));
        await products.InsertAsync(new Product(Guid.NewGuid(), "hose").SetCurrentStock(8));

        Assert.Equal(7.5m, await Manager.GetStockByCategotyAsync(category));
    }
}
