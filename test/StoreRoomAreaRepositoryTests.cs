/*
 * Tests the store room area repository's filtering, paging and counting, its list by room, and
 * lookup by area code, using one aisle with two shelves in one room and a third shelf elsewhere.
 */
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreRoomAreaRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_filters_pages_and_counts_areas()
    {
        var repository = GetRequiredService<IStoreRoomAreaRepository>();
        var room = Guid.NewGuid();
        var category = Guid.NewGuid();
        // The spell and area code set here are what the spell count and the code lookup below
        // find.
        var aisle = await repository.InsertAsync(new StoreRoomArea(Guid.NewGuid(), room, "aisle", spell: "hd").SetAreaCode("A1"));
        await repository.InsertAsync(new StoreRoomArea(Guid.NewGuid(), room, "shelf 1", aisle.Id).AddCategory(category));
        await repository.InsertAsync(new StoreRoomArea(Guid.NewGuid(), room, "shelf 2", aisle.Id));
        // This shelf is in a different room, so the roomId filter must exclude it even though its
        // name matches "shelf".
        await repository.InsertAsync(new StoreRoomArea(Guid.NewGuid(), Guid.NewGuid(), "shelf 3"));

        // "shelf" in the room matches shelf 1 and shelf 2. Sorting by name descending and taking
        // one leaves shelf 2.
        var page = await repository.GetListAsync(filterText: "shelf", roomId: room, sorting: "AreaName desc", maxResultCount: 1);

        Assert.Equal("shelf 2", Assert.Single(page).AreaName);
        Assert.Equal(2, await repository.GetCountAsync(filterText: "shelf", roomId: room));
        // Both shelves are children of the aisle, but only shelf 1 carries the category, so the
        // filters combine.
        Assert.Equal("shelf 1", Assert.Single(await repository.GetListAsync(parentId: aisle.Id, categoryIds: new List<Guid> { category })).AreaName);
        Assert.Equal(1, await repository.GetCountAsync(spell: "hd"));
        Assert.Equal(new[] { "aisle", "shelf 1", "shelf 2" }, (await repository.GetListByRoomIdAsync(room)).Select(x => x.AreaName));
        // Assert.Same checks that the lookup returns the very instance that was inserted.
        Assert.Same(aisle, await repository.FindByAreaCodeAsync("A1"));
    }
}
