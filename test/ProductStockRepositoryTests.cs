/*
 * Checks that the product stock repository finds one product's row, returns null for a product
 * that has no row, and totals stock over every row.
 */
using Jalrinix.SparePartManagement.ProductStocks;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductStockRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_by_product_and_totals_stock()
    {
        var repository = GetRequiredService<IProductStockRepository>();
        var product = Guid.NewGuid();
        await repository.InsertAsync(new ProductStock(Guid.Empty, product, 5, 3, 2));
        await repository.InsertAsync(new ProductStock(Guid.Empty, Guid.NewGuid(), 8, 8));

        Assert.Equal(3, (await repository.FindByProductIdAsync(product)).AvailableQuantity);
        Assert.Null(await repository.FindByProductIdAsync(Guid.NewGuid()));
        // The total adds the first quantity of both rows, 5 + 8 = 13, whatever their product.
        Assert.Equal(13, await repository.GetTotalStockAsync());
    }
}
