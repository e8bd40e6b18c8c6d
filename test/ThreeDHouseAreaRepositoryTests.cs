/*
 * Tests that looking up a 3D layout by number loads all of its aisles and their groups, whether
 * they were added through the aggregate or through their own repositories, and that an unknown
 * number gives null.
 */
using Jalrinix.SparePartManagement.ThreeDHouse;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ThreeDHouseAreaRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_an_area_by_no_with_its_aisles_and_groups()
    {
        var repository = GetRequiredService<IThreeDHouseAreaRepository>();
        var area = new ThreeDHouseArea(Guid.NewGuid(), "001", "Main", 10, 10, 0, 0, "Main", 12, "#000", 0, 0);
        // Aisle 1 is added through the area's collection and saved with the area.
        area.Stores.Add(new ThreeDHouseStore(Guid.NewGuid(), area.Id, "001-01", "001", "Aisle 1", 5, 2, 3, 0, 0, 0, 0));
        await repository.InsertAsync(area);
        await repository.InsertAsync(new ThreeDHouseArea(Guid.NewGuid(), "002", "Annex", 5, 5, 0, 0, "Annex", 12, "#000", 0, 0));
        // Aisle 2 and its group are inserted through their own repositories, linked only by parent
        // id.
        var aisle = await GetRequiredService<IRepository<ThreeDHouseStore, Guid>>()
            .InsertAsync(new ThreeDHouseStore(Guid.NewGuid(), area.Id, "001-02", "001", "Aisle 2", 5, 2, 3, 0, 0, 0, 0));
        await GetRequiredService<IRepository<ThreeDHouseGroup, Guid>>()
            .InsertAsync(new ThreeDHouseGroup(Guid.NewGuid(), aisle.Id, "001-02-01", "001-02", "001", "Shelf", 0, 0, 0, 2, 1, 2, 1, 1, 1));

        var found = await repository.FindByNoAsync("001");

        // Details are loaded by default, so both aisles appear whichever way they were inserted.
        Assert.Equal(new[] { "001-01", "001-02" }, found.Stores.Select(s => s.No).OrderBy(n => n));
        Assert.Equal("001-02-01", Assert.Single(found.Stores.Single(s => s.Id == aisle.Id).Groups).No);
        // includeDetails false still finds the area by its number.
        Assert.Equal("Annex", (await repository.FindByNoAsync("002", includeDetails: false)).Name);
        // An unknown number returns null instead of throwing.
        Assert.Null(await repository.FindByNoAsync("003"));
    }
}
