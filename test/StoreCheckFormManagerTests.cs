/*
 * Exercises the store check form manager. It covers creating draft and submitted forms for a check
 * job, auditing them, generating a form from a job, and copying a template form across a room's
 * products, with and without splitting. Each form's status drives its job: a draft leaves the job
 * Running, a submitted form moves it to 已提交, and the job completes once all its forms are
 * finished. CreateJobAsync sets up a stocked room and a job of an unpublished plan.
 */
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.StoreCheckForms;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreForms;
using Volo.Abp;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreCheckFormManagerTests : SparePartManagementTestBase
{
    private IStoreCheckFormManager Forms => GetRequiredService<IStoreCheckFormManager>();

    /// <summary>
    /// The expected batch is C, then today's date, then a four-digit daily sequence number.
    /// </summary>
    private static string Batch(int n) => $"C{DateTime.Now:yyyyMMdd}{n:D4}";

    /// <summary>A room holding one of each named product, and a running job of an unpublished single plan for it.</summary>
    private async Task<(Guid RoomId, StoreCheckJob Job)> CreateJobAsync(params string[] products)
    {
        var (room, shelf) = await CreateRoomAsync();
        foreach (var name in products)
        {
            await RunStoreFormAsync(StoreFormType.InStore, (await CreateProductAsync(name)).Id, room.Id, 1, shelf.Id);
        }
        // The plan is only created, not published, so the job below is made directly by the job
        // manager.
        var plan = await GetRequiredService<IStoreCheckPlanManager>().CreateAsync("yearly", DateTime.Today, null, roomIds: new List<Guid> { room.Id });
        StoreCheckJob job = null!;
        await WithUnitOfWorkAsync(async () =>
            job = await GetRequiredService<IStoreCheckJobManager>().CreateAsync(plan.Id, room.Id, DateTime.Today, DateTime.Today.AddDays(1)));
        return (room.Id, job);
    }

    private async Task<StoreCheckJobStatus> JobStatusAsync(Guid jobId) =>
        (await GetRequiredService<IStoreCheckJobRepository>().GetAsync(jobId)).Status;

    [Fact]
    public async Task A_draft_gets_the_days_next_batch_and_leaves_its_job_running_until_an_update_submits_it()
    {
        var (roomId, job) = await CreateJobAsync("a");
        // Create builds the draft in memory, with status 待提交 and a title built from the user name.
        var draft = Forms.Create(roomId, Guid.NewGuid(), "li", job.PlanId, job.Id);
        Assert.Equal((StoreCheckFormStatus.待提交, "【li】发起的盘点单"), (draft.Status, draft.Title));

        await Forms.CreateAsync(draft);
        var given = Forms.Create(roomId, Guid.NewGuid(), "li");
        given.Batch = "mine";
        // A batch set by the caller is kept.
        await Forms.CreateAsync(given);

        // The draft gets sequence 1. The form with its own batch still counts towards the
        // sequence, so the next batch is 3.
        Assert.Equal((Batch(1), "mine"), (draft.Batch, given.Batch));
        Assert.Equal(Batch(3), await Forms.GetNextBatchAsync());
        // Saving a draft leaves the job Running; only the later update to 审批中 submits it.
        Assert.Equal(StoreCheckJobStatus.Running, await JobStatusAsync(job.Id));

        draft.SetStatus(StoreCheckFormStatus.审批中);
        await Forms.UpdateAsync(draft);

        Assert.Equal(StoreCheckJobStatus.已提交, await JobStatusAsync(job.Id));
    }

    [Fact]
    public async Task Audits_apply_only_to_forms_in_approval_and_the_job_completes_when_its_last_form_finishes()
    {
        var (roomId, job) = await CreateJobAsync("a");
        // With isDraft false, the forms are created already in approval, which submits the job at
        // once.
        var first = Forms.Create(roomId, Guid.NewGuid(), "li", job.PlanId, job.Id, isDraft: false);
        var second = Forms.Create(roomId, Guid.NewGuid(), "wang", job.PlanId, job.Id, isDraft: false);
        await WithUnitOfWorkAsync(async () =>
        {
            await Forms.CreateAsync(first);
            await Forms.CreateAsync(second);
        });
        var auditor = Guid.NewGuid();

        await WithUnitOfWorkAsync(() => Forms.AuditAsync(first.Id, auditor, ProcessInstanceResult.Rejected));
        // The first form is no longer in approval, so this later pass is ignored. It stays 不通过,
        // with the first auditor as last modifier.
        await WithUnitOfWorkAsync(() => Forms.AuditAsync(first.Id, Guid.NewGuid(), ProcessInstanceResult.Pass));

        var stored = await GetRequiredService<IStoreCheckFormRepository>().GetAsync(first.Id);
        Assert.Equal((StoreCheckFormStatus.不通过, auditor), (stored.Status, stored.LastModifierId));
        // The second form is still pending, so the job stays submitted.
        Assert.Equal(StoreCheckJobStatus.已提交, await JobStatusAsync(job.Id));

        await WithUnitOfWorkAsync(() => Forms.AuditAsync(second.Id, auditor, ProcessInstanceResult.Pass));

        // A rejected form counts as finished, so once the second form passes the job completes.
        Assert.Equal(StoreCheckJobStatus.Completed, await JobStatusAsync(job.Id));
    }

    [Fact]
    public async Task A_form_by_job_checks_every_product_of_the_jobs_room_and_submits_the_job()
    {
        var (roomId, job) = await CreateJobAsync("a", "b");
        // An unknown job id yields null instead of a form.
        Assert.Null(await Forms.CreateByJobAsync(Guid.NewGuid()));

        StoreCheckForm form = null!;
        await WithUnitOfWorkAsync(async () => form = await Forms.CreateByJobAsync(job.Id));

        Assert.Equal(form.Id, Assert.Single(await GetRequiredService<IStoreCheckFormRepository>().GetListByJobIdAsync(job.Id)).Id);
        Assert.Equal((roomId, job.PlanId, StoreCheckFormStatus.待提交, Batch(1)), (form.RoomId!.Value, form.PlanId!.Value, form.Status, form.Batch));
        Assert.Equal((job.DateBegin, job.DateEnd), (form.CheckBegin!.Value, form.CheckEnd!.Value));
        // Both of the room's products are listed, with Sort values 0 and 1.
        Assert.Equal(new[] { 0, 1 }, form.Products.Select(x => x.Sort).OrderBy(x => x));
        Assert.Equal(StoreCheckJobStatus.已提交, await JobStatusAsync(job.Id));

        // The overload that takes the job entity copies the job's TenantId onto the new form.
        job.TenantId = Guid.NewGuid();
        await WithUnitOfWorkAsync(async () => form = await Forms.CreateByJobAsync(job));
        Assert.Equal(job.TenantId, form.TenantId);
    }

    [Fact]
    public async Task A_form_by_room_copies_the_templates_items_with_their_parents_and_an_empty_room_is_refused()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 1, shelf.Id);
        var template = Forms.Create(room.Id, Guid.NewGuid(), "li");
        // The child is added before its parent, so copying must remap ParentId regardless of item
        // order.
        var parent = new StoreCheckFormItem(Guid.NewGuid()) { ProductId = product.Id, RoomId = room.Id };
        var child = new StoreCheckFormItem(Guid.NewGuid()) { ProductId = product.Id, RoomId = room.Id };
        child.SetParentId(parent.Id);
        template.Items.Add(child);
        template.Items.Add(parent);

        var form = Assert.Single(await Forms.CreateCheckFormsByRoomAsync(room.Id, template));

        Assert.NotEqual(template.Id, form.Id);
        Assert.Equal(product.Id, Assert.Single(form.Products).ProductId);
        // Each copied item gets a new id and records its source id in CopyFrom, and the copied
        // child's parent is the copied parent.
        var copiedParent = form.Items.Single(x => x.CopyFrom == parent.Id);
        Assert.NotEqual(parent.Id, copiedParent.Id);
        Assert.Equal(copiedParent.Id, form.Items.Single(x => x.CopyFrom == child.Id).ParentId);

        var (empty, _) = await CreateRoomAsync("S02");
        // A room with no products is refused with a UserFriendlyException.
        await Assert.ThrowsAsync<UserFriendlyException>(() => Forms.CreateCheckFormsByRoomAsync(empty.Id, Forms.Create(empty.Id, Guid.NewGuid(), "li")));
    }
}

public class StoreCheckFormSplitTests : SparePartManagementTestBase
{
    /// <summary>
    /// Splitting is on with a base count of 1, which gives one form per product.
    /// </summary>
    protected override Dictionary<string, string?> Configuration => new()
    {
        ["Settings:SparePartManagement.CheckForms.AutoSplitCheckForms"] = "true",
        ["Settings:SparePartManagement.CheckForms.AutoSplitCheckFormsBaseCount"] = "1"
    };

    [Fact]
    public async Task Only_the_first_split_form_gets_the_templates_items_and_each_form_its_own_page_of_products()
    {
        var (room, shelf) = await CreateRoomAsync();
        foreach (var name in new[] { "a", "b", "c" })
        {
            await RunStoreFormAsync(StoreFormType.InStore, (await CreateProductAsync(name)).Id, room.Id, 1, shelf.Id);
        }
        var forms = GetRequiredService<IStoreCheckFormManager>();
        var template = forms.Create(room.Id, Guid.NewGuid(), "li");
        template.Items.Add(new StoreCheckFormItem(Guid.NewGuid()) { ProductId = Guid.NewGuid(), RoomId = room.Id });

        var split = await forms.CreateCheckFormsByRoomAsync(room.Id, template);

        // Three products make three forms, and only the first form carries the template's single
        // item.
        Assert.Equal(new[] { 1, 0, 0 }, split.Select(x => x.Items.Count));
        Assert.Equal(3, split.Select(x => Assert.Single(x.Products).ProductId).Distinct().Count());
    }
}
