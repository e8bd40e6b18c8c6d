/*
 * Checks the store check job repository's list and count filters and plan loading, using three
 * jobs of one plan: an overdue one, a completed one past its end, and an open one ending tomorrow.
 */
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreChecks;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreCheckJobRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_jobs_on_expiry_and_fills_the_plan()
    {
        var repository = GetRequiredService<IStoreCheckJobRepository>();
        var now = DateTime.Now;
        var plan = await GetRequiredService<IStoreCheckPlanRepository>()
            .InsertAsync(new StoreCheckPlan(Guid.NewGuid(), "monthly", now, null, StoreCheckPlanType.Single));
        var room = Guid.NewGuid();
        var overdue = new StoreCheckJob(Guid.NewGuid(), plan.Id, room, now.AddDays(-3), now.AddDays(-1), "overdue job");
        // This job has the same past end date as the overdue job but is Completed, so the expiry
        // filter must ignore finished jobs.
        var done = new StoreCheckJob(Guid.NewGuid(), plan.Id, room, now.AddDays(-4), now.AddDays(-1), "done job") { Status = StoreCheckJobStatus.Completed };
        var open = new StoreCheckJob(Guid.NewGuid(), plan.Id, room, now.AddDays(-1), now.AddDays(1), "open job");
        foreach (var job in new[] { overdue, done, open })
        {
            await repository.InsertAsync(job);
        }

        // Only the overdue job counts as expired, and includeDetails is what fills the Plan
        // navigation read below.
        var expired = Assert.Single(await repository.GetListAsync(expired: true, includeDetails: true));

        Assert.Equal(overdue.Id, expired.Id);
        Assert.Equal("monthly", expired.Plan.Name);
        // Not expired covers both the completed job and the open one, so the count is 2.
        Assert.Equal(2, await repository.GetCountAsync(expired: false));
        Assert.Equal(1, await repository.GetCountAsync(filterText: "open", dateEndMin: now));
        // Ascending DateBegin puts the completed job first because it began four days back.
        Assert.Equal(done.Id, Assert.Single(await repository.GetListAsync(planId: plan.Id, sorting: "DateBegin", maxResultCount: 1)).Id);
    }
}
