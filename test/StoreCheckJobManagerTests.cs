/*
 * Exercises the store check job manager. It covers linking a job to its plan, completing jobs and
 * plans from finished check forms, and creating one job per plan, room and start date. It also
 * covers cancelling and generating split check forms when a job is created. PublishSinglePlanAsync
 * publishes a one-room single plan and returns the one job that publishing created.
 */
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.BusinessLinking;
using Jalrinix.SparePartManagement.StoreCheckForms;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreForms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreCheckJobManagerTests : SparePartManagementTestBase
{
    private async Task<(StoreCheckPlan Plan, StoreCheckJob Job)> PublishSinglePlanAsync(Guid roomId)
    {
        var plans = GetRequiredService<IStoreCheckPlanManager>();
        var plan = await plans.CreateAsync("yearly", DateTime.Today, DateTime.Today.AddDays(1), StoreCheckPlanType.Single, roomIds: new List<Guid> { roomId });
        // Publishing creates the plan's jobs, and a plan with one room yields exactly one.
        await WithUnitOfWorkAsync(() => plans.PublishAsync(plan.Id));
        var job = Assert.Single(await GetRequiredService<IStoreCheckJobRepository>().GetListAsync(x => x.PlanId == plan.Id));
        return (plan, job);
    }

    [Fact]
    public async Task A_job_is_linked_to_its_plan_as_job_and_plan()
    {
        var (room, _) = await CreateRoomAsync();
        var (plan, job) = await PublishSinglePlanAsync(room.Id);

        var link = await GetRequiredService<IBusinessLinkRepository>().FindAsync(job.Id.ToString(), plan.Id.ToString());

        // The entity side of the link carries the job's title and the business side carries the
        // plan's name, each under its fixed name string.
        Assert.Equal(("盘点任务", job.Title, "盘点计划", plan.Name), (link.EntityName, link.EntityTitle, link.BusinessName, link.BusinessTitle));
    }

    [Fact]
    public async Task A_finished_check_form_completes_its_job_and_the_running_single_plan()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 5, shelf.Id);
        var (plan, job) = await PublishSinglePlanAsync(room.Id);
        var forms = GetRequiredService<IStoreCheckFormManager>();
        var form = forms.Create(room.Id, Guid.NewGuid(), "checker", plan.Id, job.Id, isDraft: false);
        // A non-draft form submits the job as soon as it is created.
        await WithUnitOfWorkAsync(() => forms.CreateAsync(form));
        Assert.Equal(StoreCheckJobStatus.已提交, (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(job.Id)).Status);

        // Passing the only form completes the job, and because the plan is single it completes the
        // plan too.
        await WithUnitOfWorkAsync(() => forms.AuditAsync(form.Id, Guid.NewGuid(), ProcessInstanceResult.Pass));

        Assert.Equal(StoreCheckJobStatus.Completed, (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(job.Id)).Status);
        Assert.Equal(StoreCheckPlanStatus.Completed, (await GetRequiredService<IStoreCheckPlanRepository>().GetAsync(plan.Id)).Status);
    }

    [Fact]
    public async Task A_job_is_created_once_per_plan_room_and_start_with_one_link_and_by_default_no_forms()
    {
        var (room, _) = await CreateRoomAsync();
        var plan = await GetRequiredService<IStoreCheckPlanManager>().CreateAsync("yearly", DateTime.Today, null, roomIds: new List<Guid> { room.Id });
        var manager = GetRequiredService<IStoreCheckJobManager>();
        var jobs = new List<StoreCheckJob>();

        // The first two jobs share a start date, so the second call returns the first job. The
        // third starts later and makes a new one.
        foreach (var (begin, end) in new[] { (0, 1), (0, 2), (7, 8) })
        {
            await WithUnitOfWorkAsync(async () =>
                jobs.Add(await manager.CreateAsync(plan.Id, room.Id, DateTime.Today.AddDays(begin), DateTime.Today.AddDays(end), "job")));
        }

        Assert.Equal(jobs[0].Id, jobs[1].Id);
        Assert.NotEqual(jobs[0].Id, jobs[2].Id);
        Assert.Equal(2, (await GetRequiredService<IStoreCheckJobRepository>().GetListAsync()).Count);
        // Each distinct job gets one business link, not each call, so there are two.
        Assert.Equal(2, (await GetRequiredService<IBusinessLinkRepository>().GetListAsync()).Count);
        Assert.Equal(StoreCheckJobStatus.Running, jobs[0].Status);
        // AutoGenerateForms is not set in this class, so no forms are generated.
        Assert.Empty(await GetRequiredService<IStoreCheckFormRepository>().GetListByJobIdAsync(jobs[0].Id));
    }

    [Fact]
    public async Task Cancelling_cancels_a_running_job_keeps_a_completed_one_and_records_the_remark_on_both()
    {
        var repository = GetRequiredService<IStoreCheckJobRepository>();
        var running = await repository.InsertAsync(new StoreCheckJob(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), DateTime.Today, DateTime.Today));
        var completed = await repository.InsertAsync(new StoreCheckJob(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), DateTime.Today, DateTime.Today) { Status = StoreCheckJobStatus.Completed });
        var manager = GetRequiredService<IStoreCheckJobManager>();

        await manager.CancelAsync(running, "wrong room");
        // Cancelling a completed job keeps its status but still records the remark.
        await manager.CancelAsync(completed, "too late");

        // The remark is read from the instance that was passed to CancelAsync.
        Assert.Equal((StoreCheckJobStatus.Cancel, "wrong room"), ((await repository.GetAsync(running.Id)).Status, running.CancelRemark));
        Assert.Equal((StoreCheckJobStatus.Completed, "too late"), ((await repository.GetAsync(completed.Id)).Status, completed.CancelRemark));
    }

    [Fact]
    public async Task Completing_a_job_of_a_periodic_plan_leaves_the_plan_running_and_an_unknown_job_is_ignored()
    {
        var (room, _) = await CreateRoomAsync();
        var plans = GetRequiredService<IStoreCheckPlanManager>();
        // An OnTime plan with a schedule expression and a period day counts as periodic.
        var plan = await plans.CreateAsync("weekly", DateTime.Today, null, StoreCheckPlanType.OnTime, "0 0 8 ? * MON", periodDay: 1, roomIds: new List<Guid> { room.Id });
        await WithUnitOfWorkAsync(() => plans.PublishAsync(plan.Id));
        var manager = GetRequiredService<IStoreCheckJobManager>();
        StoreCheckJob job = null!;
        await WithUnitOfWorkAsync(async () => job = await manager.CreateAsync(plan.Id, room.Id, DateTime.Today, DateTime.Today.AddDays(1)));

        await WithUnitOfWorkAsync(async () =>
        {
            await manager.CompletAsync(job.Id);
            // An unknown job id is ignored.
            await manager.CompletAsync(Guid.NewGuid());
        });

        Assert.Equal(StoreCheckJobStatus.Completed, (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(job.Id)).Status);
        // A periodic plan stays Runing after one of its jobs completes.
        Assert.Equal(StoreCheckPlanStatus.Runing, (await GetRequiredService<IStoreCheckPlanRepository>().GetAsync(plan.Id)).Status);
    }
}

public class StoreCheckJobFormGenerationTests : SparePartManagementTestBase
{
    /// <summary>
    /// These settings turn on form generation for new jobs, with two products per form.
    /// </summary>
    protected override Dictionary<string, string?> Configuration => new()
    {
        ["Settings:SparePartManagement.CheckForms.AutoGenerateForms"] = "true",
        ["Settings:SparePartManagement.CheckForms.AutoSplitCheckForms"] = "true",
        ["Settings:SparePartManagement.CheckForms.AutoSplitCheckFormsBaseCount"] = "2"
    };

    [Fact]
    public async Task A_new_job_gets_its_rooms_check_forms_split_by_the_base_count()
    {
        var (room, shelf) = await CreateRoomAsync();
        foreach (var name in new[] { "a", "b", "c" })
        {
            await RunStoreFormAsync(StoreFormType.InStore, (await CreateProductAsync(name)).Id, room.Id, 1, shelf.Id);
        }
        // The plan id is never stored, and the job and its forms are still created.
        var planId = Guid.NewGuid();

        StoreCheckJob job = null!;
        await WithUnitOfWorkAsync(async () =>
            job = await GetRequiredService<IStoreCheckJobManager>().CreateAsync(planId, room.Id, DateTime.Today, DateTime.Today.AddDays(1)));

        var forms = await GetRequiredService<IStoreCheckFormRepository>().GetListByJobIdAsync(job.Id);
        // Three products at two per form give forms of 2 and 1 products.
        Assert.Equal(new[] { 2, 1 }, forms.OrderByDescending(x => x.Products.Count).Select(x => x.Products.Count));
        // Each generated form takes the next batch of the day, 1 and then 2.
        Assert.Equal(new[] { 1, 2 }.Select(n => $"C{DateTime.Now:yyyyMMdd}{n:D4}"), forms.Select(x => x.Batch).OrderBy(x => x));
        // The generated forms submit the job.
        Assert.Equal(StoreCheckJobStatus.已提交, (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(job.Id)).Status);
    }
}
