/*
 * Seeds a category tree with a duplicate name, attaches products with a minimum stock and one SKU
 * each, then checks the stock-aware list and count together with the plain filters, finders and
 * counters.
 */
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductCategoryRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_filters_and_lists_categories_with_stock()
    {
        var repository = GetRequiredService<IProductCategoryRepository>();
        // The description filter "power" matches power ("power parts") and fans ("power fans") but
        // not the third category, which has no description.
        var power = await repository.InsertAsync(new ProductCategory(Guid.NewGuid(), "power", "P", null, null, description: "power parts"));
        var fans = await repository.InsertAsync(new ProductCategory(Guid.NewGuid(), "fans", "PF", null, null, power.Id, "power fans"));
        await repository.InsertAsync(new ProductCategory(Guid.NewGuid(), "fans", "F", null, null));
        var (products, skus) = (GetRequiredService<IProductRepository>(), GetRequiredService<IProductSkuRepository>());
        // Each tuple yields one product with that MinStock and one SKU holding num. fans has two
        // products, so its total is 6+4=10 and its minimum is 2+1=3. power has a total of 3 and a
        // minimum of 5.
        foreach (var (category, minStock, num) in new[] { (power.Id, 5m, 3m), (fans.Id, 2m, 6m), (fans.Id, 1m, 4m) })
        {
            var product = await products.InsertAsync(new Product(Guid.NewGuid(), "part", productCategoryId: category) { MinStock = minStock });
            await skus.InsertAsync(new ProductSku(Guid.Empty, product.Id, Guid.NewGuid(), num));
        }

        var rows = await repository.GetListWithStockAsync(description: "power", sorting: "TotalQuantity desc");

        // Sorting by TotalQuantity desc puts fans (10) first. fans meets its minimum of 3 and gets
        // "正常", while power's 3 is below 5 and gets "报警".
        Assert.Equal(new[] { (fans.Id, 10m, 3m, "正常"), (power.Id, 3m, 5m, "报警") },
            rows.Select(x => (x.Category.Id, x.TotalQuantity, x.MinQuantity, x.AlertStatus)));
        Assert.Equal(2, await repository.GetCountWithStockAsync(description: "power"));
        // "fans" matches both categories with that name. Level desc puts the nested one first, and
        // its code "00001.00001" is the first child of the first root.
        Assert.Equal("00001.00001", Assert.Single(await repository.GetListAsync(filterText: "fans", sorting: "Level desc", maxResultCount: 1)).Code);
        // Counts by exact name, so both categories named fans are included.
        Assert.Equal(2, await repository.GetCountAsync(name: "fans"));
        // The parent id separates the two same-named categories. Assert.Same requires the very
        // instance that was inserted.
        Assert.Same(fans, await repository.FindByNameAsync("fans", power.Id));
        Assert.Same(fans, await repository.FindByCodeAsync("PF"));
    }
}
