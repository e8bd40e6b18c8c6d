/*
 * Stores three inventory lines on different days and checks the repository's filters one at a
 * time: text, product, quantity range, time range and operation type, together with default
 * ordering and paging.
 */
using Jalrinix.SparePartManagement.Inventories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class InventoryRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_and_counts_inventory_lines()
    {
        var repository = GetRequiredService<IInventoryRepository>();
        var product = Guid.NewGuid();
        var day = new DateTime(2024, 5, 1);
        await repository.InsertAsync(new Inventory(Guid.Empty, product, InventoryOperate.INSTORE, 10, "B1", false, "alice", Guid.NewGuid(), day));
        await repository.InsertAsync(new Inventory(Guid.Empty, product, InventoryOperate.OUT_OF_STOCK, 4, "B2", false, "bob", Guid.NewGuid(), day.AddDays(1)));
        await repository.InsertAsync(new Inventory(Guid.Empty, Guid.NewGuid(), InventoryOperate.INSTORE, 7, "B3", false, "alice", Guid.NewGuid(), day.AddDays(2)));

        // "alice" matches the B1 and B3 lines. Taking just one and getting B3, the latest
        // operation time, shows that the list is newest first by default.
        var newest = await repository.GetListAsync(filterText: "alice", maxResultCount: 1);

        Assert.Equal("B3", Assert.Single(newest).Batch);
        Assert.Equal(2, await repository.GetCountAsync(productId: product));
        // Bounds are inclusive: 4 and 7 match, 10 does not.
        Assert.Equal(2, await repository.GetCountAsync(numMin: 4, numMax: 7));
        // Both ends are inclusive, so lines on day and day + 1 match, and the one on day + 2 does
        // not.
        Assert.Equal(2, await repository.GetCountAsync(operationTimeMin: day, operationTimeMax: day.AddDays(1)));
        Assert.Equal("B2", Assert.Single(await repository.GetListAsync(operateType: InventoryOperate.OUT_OF_STOCK)).Batch);
    }
}
