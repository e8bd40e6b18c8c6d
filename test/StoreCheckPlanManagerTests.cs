/*
 * Exercises the store check plan manager from start to finish: creating plans with their rooms,
 * validating periodic plans, update rules tied to plan status, publishing that creates one job per
 * room for single plans, and stopping with or without cancelling jobs. Plans are created through
 * the manager, publish and stop run inside WithUnitOfWorkAsync, and the results are read back
 * through the plan and job repositories.
 */
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreCheckPlanManagerTests : SparePartManagementTestBase
{
    /// <summary>
    /// Cron string for periodic plans; a plan built with it publishes fine, while a periodic plan
    /// without a cron is rejected.
    /// </summary>
    private const string Weekly = "0 0 8 ? * MON";

    private IStoreCheckPlanManager Plans => GetRequiredService<IStoreCheckPlanManager>();

    /// <summary>
    /// Reads back one plan's jobs through the repository's predicate overload.
    /// </summary>
    private async Task<List<StoreCheckJob>> JobsOfAsync(Guid planId) =>
        await GetRequiredService<IStoreCheckJobRepository>().GetListAsync(x => x.PlanId == planId);

    [Fact]
    public async Task A_plan_is_created_pending_with_its_rooms_and_a_periodic_one_needs_a_cron_and_a_positive_period()
    {
        var (a, b) = (Guid.NewGuid(), Guid.NewGuid());

        // Room a appears twice, but the stored items keep one entry per room in the order first
        // seen, a then b.
        var plan = await Plans.CreateAsync("yearly", DateTime.Today, null, roomIds: new List<Guid> { a, b, a });

        var stored = await GetRequiredService<IStoreCheckPlanRepository>().GetAsync(plan.Id);
        // With no type argument a plan is Single, and it starts Pendding.
        Assert.Equal((StoreCheckPlanType.Single, StoreCheckPlanStatus.Pendding), (stored.PlanType, stored.Status));
        Assert.Equal(new[] { a, b }, stored.Items.Select(x => x.RoomId));
        // A periodic plan with a cron but a negative period is refused with this business error
        // code.
        var error = await Assert.ThrowsAsync<BusinessException>(() =>
            Plans.CreateAsync("weekly", DateTime.Today, null, StoreCheckPlanType.OnTime, Weekly, periodDay: -1, roomIds: new List<Guid>()));
        Assert.Equal("SparePartManagement:00004", error.Code);
        // Leaving out the cron on a periodic plan fails with ArgumentException rather than a
        // business error.
        await Assert.ThrowsAsync<ArgumentException>(() =>
            Plans.CreateAsync("weekly", DateTime.Today, null, StoreCheckPlanType.OnTime, periodDay: 1, roomIds: new List<Guid>()));
    }

    [Fact]
    public async Task A_running_plan_refuses_updates_and_a_stopped_one_takes_new_values_and_rooms_and_waits_to_be_published()
    {
        var (a, b, c) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        var plan = await Plans.CreateAsync("yearly", DateTime.Today, null, roomIds: new List<Guid> { a, b });
        await WithUnitOfWorkAsync(() => Plans.PublishAsync(plan.Id));

        // After publishing, the plan is running and updating it fails; the error data carries the
        // stored name, not the new one.
        var error = await Assert.ThrowsAsync<BusinessException>(() =>
            Plans.UpdateAsync(plan.Id, "renamed", DateTime.Today, null, roomIds: new List<Guid> { b, c }));
        Assert.Equal("SparePartManagement:00008", error.Code);
        Assert.Equal("yearly", error.Data["PlanName"]);

        // Stopping the plan, here with its jobs cancelled as well, is what allows the update
        // below.
        await WithUnitOfWorkAsync(() => Plans.StopAsync(plan.Id, true));
        var updated = await Plans.UpdateAsync(plan.Id, "renamed", DateTime.Today.AddDays(1), null, roomIds: new List<Guid> { b, c });

        // The update sets the name and start date, puts the plan back to Pendding so it must be
        // published again, and replaces rooms a and b with b and c.
        Assert.Equal(("renamed", DateTime.Today.AddDays(1), StoreCheckPlanStatus.Pendding), (updated.Name, updated.DateBegin, updated.Status));
        Assert.Equal(new[] { b, c }.OrderBy(x => x), updated.Items.Select(x => x.RoomId).OrderBy(x => x));
    }

    [Fact]
    public async Task Publishing_a_single_plan_makes_one_job_per_room_a_periodic_plan_runs_without_jobs_and_a_completed_plan_stays_completed()
    {
        var (a, b) = (Guid.NewGuid(), Guid.NewGuid());
        // A period of one day and four hours gives each job an end 28 hours after the plan start,
        // as the assertion below expects.
        var single = await Plans.CreateAsync("yearly", DateTime.Today, null, periodDay: 1, periodHour: 4, roomIds: new List<Guid> { a, b });
        var periodic = await Plans.CreateAsync("weekly", DateTime.Today, null, StoreCheckPlanType.OnTime, Weekly, periodDay: 1, roomIds: new List<Guid> { a });

        await WithUnitOfWorkAsync(() => Plans.PublishAsync(single.Id));
        await WithUnitOfWorkAsync(() => Plans.PublishAsync(periodic.Id));

        var jobs = await JobsOfAsync(single.Id);
        Assert.Equal(new[] { a, b }.OrderBy(x => x), jobs.Select(x => x.RoomId).OrderBy(x => x));
        Assert.All(jobs, x => Assert.Equal((DateTime.Today, DateTime.Today.AddHours(28)), (x.DateBegin, x.DateEnd)));
        // Publishing a periodic plan creates no jobs yet but still moves the plan to Runing.
        Assert.Empty(await JobsOfAsync(periodic.Id));
        var plans = GetRequiredService<IStoreCheckPlanRepository>();
        Assert.Equal(StoreCheckPlanStatus.Runing, (await plans.GetAsync(single.Id)).Status);
        Assert.Equal(StoreCheckPlanStatus.Runing, (await plans.GetAsync(periodic.Id)).Status);

        // Forces the plan to Completed directly through the repository; SetStatus returns the
        // plan, so it can go straight into UpdateAsync.
        await plans.UpdateAsync((await plans.GetAsync(single.Id)).SetStatus(StoreCheckPlanStatus.Completed));
        await WithUnitOfWorkAsync(() => Plans.PublishAsync(single.Id));
        Assert.Equal(StoreCheckPlanStatus.Completed, (await plans.GetAsync(single.Id)).Status);
    }

    [Fact]
    public async Task Stopping_a_plan_cancels_its_running_jobs_and_keeps_submitted_ones()
    {
        var plan = await Plans.CreateAsync("yearly", DateTime.Today, null, roomIds: new List<Guid> { Guid.NewGuid(), Guid.NewGuid() });
        await WithUnitOfWorkAsync(() => Plans.PublishAsync(plan.Id));
        var jobs = await JobsOfAsync(plan.Id);
        // Marks one job 已提交 so the stop below meets a job status it must leave alone.
        jobs[1].Status = StoreCheckJobStatus.已提交;
        await GetRequiredService<IStoreCheckJobRepository>().UpdateAsync(jobs[1]);

        await WithUnitOfWorkAsync(() => Plans.StopAsync(plan.Id, true));

        Assert.Equal(StoreCheckPlanStatus.Stop, (await GetRequiredService<IStoreCheckPlanRepository>().GetAsync(plan.Id)).Status);
        var after = (await JobsOfAsync(plan.Id)).ToDictionary(x => x.Id);
        // The running job is cancelled with this fixed remark, while the 已提交 job keeps its status
        // and gets no remark.
        Assert.Equal((StoreCheckJobStatus.Cancel, "计划停止，自动撤销"), (after[jobs[0].Id].Status, after[jobs[0].Id].CancelRemark));
        Assert.Equal((StoreCheckJobStatus.已提交, (string?)null), (after[jobs[1].Id].Status, after[jobs[1].Id].CancelRemark));
    }

    [Fact]
    public async Task Stopping_a_plan_without_cancellAllJob_leaves_its_jobs_running()
    {
        var plan = await Plans.CreateAsync("yearly", DateTime.Today, null, roomIds: new List<Guid> { Guid.NewGuid() });
        await WithUnitOfWorkAsync(() => Plans.PublishAsync(plan.Id));

        // Without the second argument the plan stops but its job stays Running, which is the
        // status published jobs start in.
        await WithUnitOfWorkAsync(() => Plans.StopAsync(plan.Id));

        Assert.Equal(StoreCheckPlanStatus.Stop, (await GetRequiredService<IStoreCheckPlanRepository>().GetAsync(plan.Id)).Status);
        Assert.Equal(StoreCheckJobStatus.Running, Assert.Single(await JobsOfAsync(plan.Id)).Status);
    }

    [Fact]
    public async Task Published_jobs_are_titled_with_their_room_names()
    {
        var rooms = GetRequiredService<IStoreRoomRepository>();
        var main = await rooms.InsertAsync(new StoreRoom(Guid.NewGuid(), "Main store", "S01", true, "S01"));
        var field = await rooms.InsertAsync(new StoreRoom(Guid.NewGuid(), "Field store", "S02", true, "S02"));
        var plan = await Plans.CreateAsync("yearly", DateTime.Today, null, roomIds: new List<Guid> { main.Id, field.Id });

        await WithUnitOfWorkAsync(() => Plans.PublishAsync(plan.Id));

        // Each job title is a fixed template filled with the plan name and its room's name;
        // sorting keeps the check independent of job order.
        Assert.Equal(new[] { "盘点计划:【yearly】对应库房【Field store】任务", "盘点计划:【yearly】对应库房【Main store】任务" },
            (await JobsOfAsync(plan.Id)).Select(x => x.Title).OrderBy(x => x));
    }
}
