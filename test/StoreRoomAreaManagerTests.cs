/*
 * Tests for the store room area manager: full names built from parent chains, category checks,
 * deletion checks and emptiness by summed SKU quantity. All areas and SKUs created here share the
 * instance's room id.
 */
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Volo.Abp;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreRoomAreaManagerTests : SparePartManagementTestBase
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own room id.
    /// </summary>
    private readonly Guid _room = Guid.NewGuid();

    private IStoreRoomAreaManager Manager => GetRequiredService<IStoreRoomAreaManager>();

    /// <summary>
    /// When a category is given, it is attached before the insert, so the stored area already
    /// carries it.
    /// </summary>
    private Task<StoreRoomArea> InsertAsync(string name, Guid? parentId = null, Guid? categoryId = null)
    {
        var area = new StoreRoomArea(Guid.NewGuid(), _room, name, parentId);
        return GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(categoryId.HasValue ? area.AddCategory(categoryId.Value) : area);
    }

    private Task<ProductSku> InsertSkuAsync(Guid shelfId, decimal num) =>
        GetRequiredService<IProductSkuRepository>().InsertAsync(new ProductSku(Guid.NewGuid(), Guid.NewGuid(), _room, num, shelfId: shelfId));

    [Fact]
    public async Task The_full_name_joins_the_names_of_the_parents()
    {
        var a = await InsertAsync("A");
        var b = await InsertAsync("B", a.Id);

        // Area C is never stored. Its name is joined after the stored parents B and A, root first.
        // A root area's full name is just its own name.
        Assert.Equal("A/B/C", await Manager.GetFullNameAsync(new StoreRoomArea(Guid.NewGuid(), _room, "C", b.Id)));
        Assert.Equal("A", await Manager.GetFullNameAsync(a));
    }

    [Fact]
    public async Task An_area_takes_only_its_categories_and_one_without_categories_takes_any()
    {
        var (seals, valves) = (Guid.NewGuid(), Guid.NewGuid());
        var open = await InsertAsync("open");
        var sealShelf = await InsertAsync("seal shelf", categoryId: seals);

        // An area with no categories accepts any category, and no exception is expected here.
        await Manager.CheckCategoryAsync(open.Id, valves);
        await Manager.CheckCategoryAsync(sealShelf.Id, seals);
        // A category outside the area's list is rejected with the business code checked here.
        Assert.Equal("SparePartManagement:00013", (await Assert.ThrowsAsync<BusinessException>(() => Manager.CheckCategoryAsync(sealShelf.Id, valves))).Code);
        // An unknown area id fails differently, with a user-friendly exception.
        await Assert.ThrowsAsync<UserFriendlyException>(() => Manager.CheckCategoryAsync(Guid.NewGuid(), seals));
    }

    [Fact]
    public async Task An_area_with_children_or_any_sku_cannot_be_deleted()
    {
        var aisle = await InsertAsync("aisle");
        var bay = await InsertAsync("bay", aisle.Id);
        var shelf = await InsertAsync("shelf");
        // The SKU holds zero units, so deletion is blocked by the SKU existing, not by its
        // quantity.
        await InsertSkuAsync(shelf.Id, 0);

        foreach (var id in new[] { aisle.Id, shelf.Id })
        {
            Assert.Equal("SparePartManagement:00015", (await Assert.ThrowsAsync<BusinessException>(() => Manager.CheckDeletionAsync(id))).Code);
        }
        // The bay has no children and no SKUs, so it passes the check.
        await Manager.CheckDeletionAsync(bay.Id);
    }

    [Fact]
    public async Task An_area_is_empty_while_its_skus_sum_to_nothing()
    {
        var stocked = await InsertAsync("stocked");
        var drained = await InsertAsync("drained");
        await InsertSkuAsync(stocked.Id, 0);
        await InsertSkuAsync(stocked.Id, 2);
        await InsertSkuAsync(drained.Id, 0);

        // Quantities 0 and 2 sum to 2, so stocked is not empty. Drained has a SKU but sums to 0,
        // so it counts as empty.
        Assert.Equal((false, true), (await Manager.IsEmptyAsync(stocked.Id), await Manager.IsEmptyAsync(drained.Id)));
    }
}
