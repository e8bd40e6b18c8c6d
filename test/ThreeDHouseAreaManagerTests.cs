/*
 * Tests the 3D layout manager. UpdateToStoreRoomAsync copies a layout's aisles, groups and bins
 * into store room areas of the room linked through StoreRoomId, and repeated syncs must keep area
 * ids stable while applying renames and removals. It also tests the next layout number and syncs
 * after aisles or groups are deleted through their own repositories.
 */
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.ThreeDHouse;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ThreeDHouseAreaManagerTests : SparePartManagementTestBase
{
    /// <summary>Two aisles (A1, A2), each with one group holding two bins.</summary>
    private static ThreeDHouseArea CreateLayout(string no = "001")
    {
        var area = new ThreeDHouseArea(Guid.NewGuid(), no, "hall", 10, 10, 0, 0, "hall", 12, "#000", 0, 0);
        foreach (var aisle in new[] { "A1", "A2" })
        {
            // Store, group and bin numbers are prefixed with the aisle, so every bin number is
            // unique across aisles, such as "A1-B1". These numbers come back as the synced areas'
            // AreaCode.
            var store = new ThreeDHouseStore(Guid.NewGuid(), area.Id, aisle, area.No, $"aisle {aisle}", 1, 1, 1, 0, 0, 0, 0);
            var group = new ThreeDHouseGroup(Guid.NewGuid(), store.Id, $"{aisle}-G", aisle, area.No, $"group {aisle}", 0, 0, 0, 1, 1, 1, 1, 1, 1);
            foreach (var bin in new[] { "B1", "B2" })
            {
                group.Bins.Add(new ThreeDHouseBin(Guid.NewGuid(), group.Id, null, $"{aisle}-{bin}", $"bin {aisle}-{bin}", group.No, aisle, area.No, 0, 0, 0, "", ThreeDHouseBinState.Normal, 0));
            }
            store.Groups.Add(group);
            area.Stores.Add(store);
        }
        return area;
    }

    [Fact]
    public async Task Syncing_a_layout_again_keeps_its_areas_renames_and_deletes_what_changed()
    {
        var area = await GetRequiredService<IThreeDHouseAreaRepository>().InsertAsync(CreateLayout());
        var manager = GetRequiredService<IThreeDHouseAreaManager>();
        var areas = GetRequiredService<IStoreRoomAreaRepository>();

        // The first sync yields 2 aisles at level 1, 2 groups at level 2 and 4 bins at level 3,
        // eight areas in all.
        await manager.UpdateToStoreRoomAsync(area.Id);
        var synced = await areas.GetListByRoomIdAsync(area.StoreRoomId!.Value);
        Assert.Equal(new[] { (1, 2), (2, 2), (3, 4) }, synced.GroupBy(x => x.Level).OrderBy(g => g.Key).Select(g => (g.Key, g.Count())));
        // The ids are recorded by area code so that later syncs can be checked to reuse the same
        // areas.
        var first = synced.ToDictionary(x => x.AreaCode, x => x.Id);

        await manager.UpdateToStoreRoomAsync(area.Id);
        // A second sync with nothing changed leaves every code mapped to the same id.
        Assert.Equal(first, (await areas.GetListByRoomIdAsync(area.StoreRoomId.Value)).ToDictionary(x => x.AreaCode, x => x.Id));

        var group = area.Stores.First().Groups.Single();
        // The first bin of aisle A1 is renamed and its last bin is removed from the in-memory
        // layout before the next sync.
        group.Bins.First().Name = "renamed";
        group.Bins.Remove(group.Bins.Last());
        await manager.UpdateToStoreRoomAsync(area.Id);

        var last = await areas.GetListByRoomIdAsync(area.StoreRoomId.Value);
        // Eight areas minus the removed bin leaves seven.
        Assert.Equal(7, last.Count);
        Assert.Equal("renamed", last.Single(x => x.AreaCode == "A1-B1").AreaName);
        Assert.DoesNotContain(last, x => x.AreaCode == "A1-B2");
        // Every remaining area, including the renamed one, keeps the id from the first sync.
        Assert.All(last, x => Assert.Equal(first[x.AreaCode], x.Id));
    }

    [Fact]
    public async Task The_next_number_follows_the_highest_area_number_padded_to_three_digits()
    {
        var manager = GetRequiredService<IThreeDHouseAreaManager>();
        // With no layouts stored, numbering starts at "001".
        Assert.Equal("001", await manager.GetNextNoAsync());

        var first = await GetRequiredService<IThreeDHouseAreaRepository>().InsertAsync(CreateLayout("001"));
        await GetRequiredService<IThreeDHouseAreaRepository>().InsertAsync(CreateLayout("002"));
        await GetRequiredService<IThreeDHouseAreaRepository>().DeleteAsync(first.Id);

        // "001" is deleted and "002" remains. The next number follows the highest remaining number
        // rather than the count, padded to three digits.
        Assert.Equal("003", await manager.GetNextNoAsync());
    }

    [Fact]
    public async Task Aisles_and_racks_deleted_through_their_own_repositories_leave_the_layout_and_their_areas()
    {
        var area = await GetRequiredService<IThreeDHouseAreaRepository>().InsertAsync(CreateLayout());
        var aisles = GetRequiredService<IRepository<ThreeDHouseStore, Guid>>();
        var racks = GetRequiredService<IRepository<ThreeDHouseGroup, Guid>>();
        // An extra aisle and an extra group are added through their own repositories, and the
        // first sync turns them into areas.
        var aisle = await aisles.InsertAsync(new ThreeDHouseStore(Guid.NewGuid(), area.Id, "A3", area.No, "aisle A3", 1, 1, 1, 0, 0, 0, 0));
        var rack = await racks.InsertAsync(new ThreeDHouseGroup(Guid.NewGuid(), area.Stores.First().Id, "A1-G2", "A1", area.No, "group A1-G2", 0, 0, 0, 1, 1, 1, 1, 1, 1));
        var manager = GetRequiredService<IThreeDHouseAreaManager>();
        await manager.UpdateToStoreRoomAsync(area.Id);

        await aisles.DeleteAsync(aisle.Id);
        await racks.DeleteAsync(rack.Id);
        // After both are deleted through their repositories, the sync returns the layout with only
        // the original aisles and groups and removes their areas.
        var layout = await manager.UpdateToStoreRoomAsync(area.Id);

        Assert.Equal(new[] { "A1", "A2" }, layout.Stores.Select(x => x.No).OrderBy(x => x));
        Assert.Equal("A1-G", Assert.Single(layout.Stores.Single(x => x.No == "A1").Groups).No);
        var codes = (await GetRequiredService<IStoreRoomAreaRepository>().GetListByRoomIdAsync(area.StoreRoomId!.Value)).Select(x => x.AreaCode);
        Assert.DoesNotContain("A3", codes);
        Assert.DoesNotContain("A1-G2", codes);
    }
}
