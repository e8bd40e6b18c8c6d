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
        await WithUnitOfWorkAsync(() => forms.CreateAsync(form));
        Assert.Equal(StoreCheckJobStatus.已提交, (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(job.Id)).Status);

        await WithUnitOfWorkAsync(() => forms.AuditAsync(form.Id, Guid.NewGuid(), ProcessInstanceResult.Pass));

        Assert.Equal(StoreCheckJobStatus.Completed, (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(job.Id)).Status);
        Assert.Equal(StoreCheckPlanStatus.Completed, (await GetRequiredService<IStoreCheckPlanRepository>().GetAsync(plan.Id)).Status);
    }
}

public class StoreCheckJobFormGenerationTests : SparePartManagementTestBase
{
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
        var planId = Guid.NewGuid();

        StoreCheckJob job = null!;
        await WithUnitOfWorkAsync(async () =>
            job = await GetRequiredService<IStoreCheckJobManager>().CreateAsync(planId, room.Id, DateTime.Today, DateTime.Today.AddDays(1)));

        var forms = await GetRequiredService<IStoreCheckFormRepository>().GetListByJobIdAsync(job.Id);
        Assert.Equal(new[] { 2, 1 }, forms.OrderByDescending(x => x.Products.Count).Select(x => x.Products.Count));
        Assert.Equal(StoreCheckJobStatus.已提交, (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(job.Id)).Status);
    }
}
