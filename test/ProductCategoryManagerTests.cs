/*
 * Checks the category manager by building small category trees through it and reading the results
 * back through the repository. The tests cover the slash-joined display path, level and dotted
 * code after a move, optimistic concurrency on update, and the guard that blocks deletion. Each
 * test creates its own roots and children in a fixed order, so the expected codes depend on that
 * order within the test.
 */
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Volo.Abp;
using Volo.Abp.Data;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductCategoryManagerTests : SparePartManagementTestBase
{
    /// <summary>
    /// Resolved from the container on every access instead of being stored in a field.
    /// </summary>
    private IProductCategoryManager Manager => GetRequiredService<IProductCategoryManager>();

    /// <summary>
    /// Passes null for the three middle arguments, and a null parentId makes the new category a
    /// root.
    /// </summary>
    private Task<ProductCategory> CreateAsync(string name, Guid? parentId = null) => Manager.CreateAsync(name, null, null, null, parentId);

    [Fact]
    public async Task A_new_category_stores_its_full_path_as_display_name()
    {
        // Builds a three-level chain, power → fans → bearing, so the deepest node has two
        // ancestors in its path.
        var power = await CreateAsync("power");
        var fans = await CreateAsync("fans", power.Id);
        var bearing = await CreateAsync("bearing", fans.Id);

        // Read back through the repository so the assertion checks the persisted value and not
        // only the object the manager returned.
        var stored = await GetRequiredService<IProductCategoryRepository>().GetAsync(bearing.Id);
        // A root's display name is its bare name, while a nested one joins its ancestors' names
        // with "/".
        Assert.Equal(("power", "power/fans/bearing"), (power.DisplayName, stored.DisplayName));
    }

    [Fact]
    public async Task An_update_rebuilds_the_path_and_refuses_a_stale_concurrency_stamp()
    {
        var power = await CreateAsync("power");
        var tools = await CreateAsync("tools");
        var fans = await CreateAsync("fans", power.Id);
        // Captured before the first update, which changes the stamp, so passing this value a
        // second time has to fail.
        var readStamp = fans.ConcurrencyStamp;

        // Renames and moves the category in one call, so the stored path becomes "tools/fan".
        await Manager.UpdateAsync(fans.Id, "fan", tools.Id, concurrencyStamp: readStamp);

        Assert.Equal("tools/fan", (await GetRequiredService<IProductCategoryRepository>().GetAsync(fans.Id)).DisplayName);
        // The stamp read before the first update no longer matches the stored one, so
        // AbpDbConcurrencyException is expected.
        await Assert.ThrowsAsync<AbpDbConcurrencyException>(() => Manager.UpdateAsync(fans.Id, "fans", power.Id, concurrencyStamp: readStamp));
    }

    [Fact]
    public async Task A_moved_category_is_coded_under_its_new_parent_and_its_children_follow()
    {
        // power and tools are roots created in that order, so tools takes the second root code,
        // 00002.
        var power = await CreateAsync("power");
        var tools = await CreateAsync("tools");
        var fans = await CreateAsync("fans", power.Id);
        var bearing = await CreateAsync("bearing", fans.Id);

        // Moves fans under tools and keeps its name, so only the parent changes.
        await Manager.UpdateAsync(fans.Id, "fans", tools.Id);

        var repository = GetRequiredService<IProductCategoryRepository>();
        var (movedFans, movedBearing) = (await repository.GetAsync(fans.Id), await repository.GetAsync(bearing.Id));
        // tools had no children, so fans becomes its first child: level 2, code "00002.00001".
        // bearing is never updated itself, yet it is re-coded under its moved parent as
        // "00002.00001.00001".
        Assert.Equal((2, "00002.00001"), (movedFans.Level, movedFans.Code));
        Assert.Equal((3, "00002.00001.00001"), (movedBearing.Level, movedBearing.Code));
    }

    [Fact]
    public async Task A_category_with_children_products_or_room_areas_cannot_be_deleted()
    {
        // Each blocker is set up once: power has a child, seals has a product, and valves is
        // linked from a store room area. fans has none of these.
        var power = await CreateAsync("power");
        var fans = await CreateAsync("fans", power.Id);
        var seals = await CreateAsync("seals");
        var valves = await CreateAsync("valves");
        await CreateProductAsync(categoryId: seals.Id);
        // The area gets a random room id, and AddCategory returns the area so it can be inserted
        // in the same expression.
        await GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(new StoreRoomArea(Guid.NewGuid(), Guid.NewGuid(), "A1").AddCategory(valves.Id));

        // All three blocked categories must fail with the same business error code.
        foreach (var id in new[] { power.Id, seals.Id, valves.Id })
        {
            Assert.Equal("SparePartManagement:00016", (await Assert.ThrowsAsync<BusinessException>(() => Manager.CheckDeletionAsync(id))).Code);
        }
        // A leaf with no products and no room areas passes the check without throwing.
        await Manager.CheckDeletionAsync(fans.Id);
    }
}
