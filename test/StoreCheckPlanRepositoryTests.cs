/*
 * Checks the store check plan repository's filtering, sorting, paging and counts over three plans
 * with staggered start dates, and that includeDetails loads plan items together with their rooms.
 */
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreCheckPlanRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_and_counts_plans()
    {
        var repository = GetRequiredService<IStoreCheckPlanRepository>();
        var room = await GetRequiredService<IRepository<StoreRoom, Guid>>().InsertAsync(new StoreRoom(Guid.NewGuid(), "main", "S01", true, null));
        var day = new DateTime(2024, 5, 1);
        await repository.InsertAsync(new StoreCheckPlan(Guid.NewGuid(), "monthly check", day, null, StoreCheckPlanType.Single));
        await repository.InsertAsync(new StoreCheckPlan(Guid.NewGuid(), "weekly check", day.AddDays(7), null, StoreCheckPlanType.OnTime, "0 0 * * 1", periodDay: 1)
            .SetStatus(StoreCheckPlanStatus.Runing));
        await repository.InsertAsync(new StoreCheckPlan(Guid.NewGuid(), "yearly audit", day.AddDays(30), null, StoreCheckPlanType.Single).AddItem(room.Id));

        // Both names containing "check" match, and a descending start with one result picks the
        // weekly plan, which starts seven days after the monthly one.
        Assert.Equal("weekly check", Assert.Single(await repository.GetListAsync(filterText: "check", sorting: "DateBegin desc", maxResultCount: 1)).Name);
        Assert.Equal(2, await repository.GetCountAsync(planType: StoreCheckPlanType.Single));
        // Only the yearly audit begins after the first day and is still Pendding, because the
        // weekly plan was set to Runing.
        Assert.Equal(1, await repository.GetCountAsync(dateBeginMin: day.AddDays(1), status: StoreCheckPlanStatus.Pendding));
        // includeDetails loads the item added by AddItem along with its Room, whose name is read
        // here.
        Assert.Equal("main", Assert.Single(await repository.GetListAsync(filterText: "audit", includeDetails: true)).Items.Single().Room.Name);
    }
}
