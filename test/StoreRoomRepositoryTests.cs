/*
 * Tests that store room lists filter by text and enabled state, page with skip and take, and count
 * by description.
 */
using Jalrinix.SparePartManagement.StoreRooms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreRoomRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_and_counts_rooms()
    {
        var repository = GetRequiredService<IStoreRoomRepository>();
        await repository.InsertAsync(new StoreRoom(Guid.Empty, "tool room", "S02", true, "hand tools", "north"));
        await repository.InsertAsync(new StoreRoom(Guid.Empty, "spare parts", "S01", true, null, "north wing"));
        await repository.InsertAsync(new StoreRoom(Guid.Empty, "archive", "S03", false, null, "north"));

        // "north" matches the two enabled rooms, and the disabled archive is filtered out.
        // Skipping one leaves the tool room, so the expected order has the S01 room first.
        var page = await repository.GetListAsync(filterText: "north", isEnabled: true, skipCount: 1, maxResultCount: 1);

        Assert.Equal("tool room", Assert.Single(page).Name);
        Assert.Equal(2, await repository.GetCountAsync(filterText: "north", isEnabled: true));
        // The description filter matches the substring "tools" in "hand tools" only.
        Assert.Equal(1, await repository.GetCountAsync(description: "tools"));
    }
}
