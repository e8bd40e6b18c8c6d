/*
 * Checks the request form repository's filters, paging and counts on two forms that share a
 * product. One is a take that draws from a named room. The other is a move into that room from
 * another room.
 */
using Jalrinix.SparePartManagement.RequestFormItems;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class RequestFormRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_and_counts_request_forms()
    {
        var repository = GetRequiredService<IRequestFormRepository>();
        var room = (await GetRequiredService<IRepository<StoreRoom, Guid>>().InsertAsync(new StoreRoom(Guid.NewGuid(), "main", "S01", true, null))).Id;
        var (product, otherRoom, bobId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        var day = new DateTime(2024, 5, 1);
        var take = new RequestForm(Guid.NewGuid(), "pump take", Guid.NewGuid(), day, "alice", RequestFormState.Ready, RequestFormType.Take, "R001");
        take.Items.Add(new RequestFormItem(Guid.NewGuid(), product, take.Id, room, null, null, null, 2));
        var move = new RequestForm(Guid.NewGuid(), "pump move", bobId, day.AddDays(1), "bob", RequestFormState.Reviewed, RequestFormType.MoveStore, "R002");
        move.Items.Add(new RequestFormItem(Guid.NewGuid(), product, move.Id, otherRoom, null, room, null, 1));
        await repository.InsertAsync(take);
        // This time is taken between the two inserts, so only the move was created at or after it.
        var betweenInserts = DateTime.Now;
        await repository.InsertAsync(move);

        Assert.Equal(1, await repository.GetCountByCreationTimeAsync(betweenInserts));
        // The room filter matches only the take, whose item draws from the room; the move only
        // targets it. includeDetails loads each item's Room.
        var listed = Assert.Single(await repository.GetListAsync(roomId: room, ids: new[] { take.Id, move.Id }, includeDetails: true));
        Assert.Equal("main", listed.Items.Single().Room.Name);
        // The target-room filter matches the move instead.
        Assert.Equal(move.Id, Assert.Single(await repository.GetListAsync(toRoomId: room)).Id);
        // Both batches contain R00, yet a page of one returns the move.
        Assert.Equal(move.Id, Assert.Single(await repository.GetListAsync(filterText: "R00", maxResultCount: 1)).Id);
        Assert.Equal(2, await repository.GetCountAsync(filterText: "pump"));
        // The user filter together with a minimum request date of the second day narrows the two
        // forms to the move.
        Assert.Equal(1, await repository.GetCountAsync(userId: bobId, requestDateMin: day.AddDays(1)));
    }
}
