/*
 * Exercises the request form manager against the test database. It covers moving stock for a move
 * request, either by a direct MoveAsync call or by the handler that reacts when an auto-completed
 * form is saved in AddedToStock. It also covers auditing, daily batch numbering and linking a form
 * to its business. The move tests share CreateMoveAsync for the setup and AssertMovedAsync for the
 * expected outcome. Both hard-code moving 4 out of 10 and the R1 batch.
 */
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.BusinessLinking;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.RequestFormItems;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreForms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class RequestFormManagerTests : SparePartManagementTestBase
{
    /// <summary>10 on a shelf of room S01, and a move request of num (4) of them to a shelf of room S02.</summary>
    private async Task<(RequestForm Form, Guid SourceSkuId, Guid TargetShelfId)> CreateMoveAsync(decimal num = 4)
    {
        var (source, sourceShelf) = await CreateRoomAsync("S01");
        var (target, targetShelf) = await CreateRoomAsync("S02");
        var product = await CreateProductAsync();
        // Receiving 10 onto the source shelf creates the SKU that the move item draws from, and
        // its id is what the item and the assertions point at.
        var skuId = (await RunStoreFormAsync(StoreFormType.InStore, product.Id, source.Id, 10, sourceShelf.Id)).ProductSkuId!.Value;
        // The form starts Reviewed with batch R1. The store forms a move produces carry batches
        // beginning "R1-", which is how AssertMovedAsync finds them.
        var form = new RequestForm(Guid.NewGuid(), "move", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Reviewed, RequestFormType.MoveStore) { Batch = "R1" };
        form.Items.Add(new RequestFormItem(Guid.NewGuid(), product.Id, form.Id, source.Id, skuId, target.Id, targetShelf.Id, num));
        await GetRequiredService<IRequestFormRepository>().InsertAsync(form);
        return (form, skuId, targetShelf.Id);
    }

    private async Task AssertMovedAsync(RequestForm form, Guid sourceSkuId, Guid targetShelfId)
    {
        var skus = GetRequiredService<IProductSkuRepository>();
        // The source SKU keeps 10 - 4 = 6.
        Assert.Equal(6, (await skus.GetAsync(sourceSkuId)).Num);
        // The moved quantity lands in a single SKU on the target shelf.
        Assert.Equal(4, Assert.Single(await skus.GetListAsync(shelfId: targetShelfId)).Num);
        var forms = await GetRequiredService<IStoreFormRepository>().GetListAsync(x => x.Batch.StartsWith("R1-"));
        // Each move yields exactly one MoveStoreToOut and one MoveStoreToIn form, and when ordered
        // by batch the out form comes first.
        Assert.Equal(new[] { StoreFormType.MoveStoreToOut, StoreFormType.MoveStoreToIn }, forms.OrderBy(x => x.Batch).Select(x => x.FormType));
        // A successful move also sets the request form to Completed.
        Assert.Equal(RequestFormState.Completed, (await GetRequiredService<IRequestFormRepository>().GetAsync(form.Id)).State);
    }

    [Fact]
    public async Task An_approved_move_stores_its_out_and_in_forms()
    {
        var (form, skuId, shelfId) = await CreateMoveAsync();

        await WithUnitOfWorkAsync(async () =>
        {
            // MoveAsync acts only on a move in AddedToStock, so the state has to be set before the
            // call.
            form.SetState(RequestFormState.AddedToStock);
            await GetRequiredService<IRequestFormManager>().MoveAsync(form);
        });

        await AssertMovedAsync(form, skuId, shelfId);
    }

    [Fact]
    public async Task A_move_set_to_added_to_stock_with_auto_completion_is_moved_by_its_handler()
    {
        var (form, skuId, shelfId) = await CreateMoveAsync();

        await WithUnitOfWorkAsync(async () =>
        {
            // There is no MoveAsync call here: with IsAutoCompleted set, saving the form in
            // AddedToStock is enough for the handler to perform the same move.
            form.IsAutoCompleted = true;
            form.SetState(RequestFormState.AddedToStock);
            await GetRequiredService<IRequestFormRepository>().UpdateAsync(form);
        });

        await AssertMovedAsync(form, skuId, shelfId);
    }

    private async Task<RequestForm> InsertFormAsync(RequestFormType type = RequestFormType.Take, RequestFormState state = RequestFormState.Ready) =>
        await GetRequiredService<IRequestFormRepository>().InsertAsync(
            new RequestForm(Guid.NewGuid(), "form", Guid.NewGuid(), DateTime.Now, "user", state, type) { Batch = "R9" });

    [Fact]
    public async Task Auditing_approves_to_reviewed_rejects_to_no_pass_and_ignores_an_unknown_form()
    {
        var manager = GetRequiredService<IRequestFormManager>();
        var approved = await InsertFormAsync();
        var rejected = await InsertFormAsync();

        await manager.AuditAsync(approved.Id, ProcessInstanceResult.Approved);
        await manager.AuditAsync(rejected.Id, ProcessInstanceResult.Rejected);
        // An id with no form behind it is ignored rather than throwing.
        await manager.AuditAsync(Guid.NewGuid(), ProcessInstanceResult.Approved);

        var forms = GetRequiredService<IRequestFormRepository>();
        Assert.Equal(RequestFormState.Reviewed, (await forms.GetAsync(approved.Id)).State);
        Assert.Equal(RequestFormState.NoPass, (await forms.GetAsync(rejected.Id)).State);
    }

    [Fact]
    public async Task The_next_batch_carries_the_type_and_counts_todays_forms_of_every_type()
    {
        var manager = GetRequiredService<IRequestFormManager>();
        // With no forms yet today the sequence part is 0001. The digit before it differs by type:
        // 1 for MoveStore here and 2 for ReturnAndCountIt below.
        Assert.Equal($"R{DateTime.Now:yyyyMMdd}10001", await manager.GetNextBatchAsync(RequestFormType.MoveStore));

        await InsertFormAsync(RequestFormType.Take);

        // The Take form counts towards the sequence even though a different type is asked for, so
        // the sequence becomes 0002.
        Assert.Equal($"R{DateTime.Now:yyyyMMdd}20002", await manager.GetNextBatchAsync(RequestFormType.ReturnAndCountIt));
    }

    [Fact]
    public async Task Only_a_move_in_added_to_stock_is_moved()
    {
        var manager = GetRequiredService<IRequestFormManager>();
        var (move, skuId, _) = await CreateMoveAsync();
        // A Take form already in AddedToStock shows that the form type gates the move, not only
        // the state.
        var take = await InsertFormAsync(RequestFormType.Take, RequestFormState.AddedToStock);

        await WithUnitOfWorkAsync(async () =>
        {
            // The move form is still Reviewed, so neither call moves anything.
            await manager.MoveAsync(move);
            await manager.MoveAsync(take);
        });

        Assert.Equal((RequestFormState.Reviewed, RequestFormState.AddedToStock), (move.State, take.State));
        // Stock and store forms are untouched: the SKU keeps its 10 and no R1- forms exist.
        Assert.Equal(10, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);
        Assert.Empty(await GetRequiredService<IStoreFormRepository>().GetListAsync(x => x.Batch.StartsWith("R1-")));
    }

    [Fact]
    public async Task A_failing_automatic_move_is_swallowed_and_leaves_the_form_added_to_stock()
    {
        // Asking to move 40 when only 10 are in stock makes the move fail.
        var (form, skuId, _) = await CreateMoveAsync(num: 40);

        await WithUnitOfWorkAsync(async () =>
        {
            form.IsAutoCompleted = true;
            form.SetState(RequestFormState.AddedToStock);
            // The failure inside the handler does not abort this save. The form stays stored in
            // AddedToStock, never reaches Completed, and the SKU keeps all 10.
            await GetRequiredService<IRequestFormRepository>().UpdateAsync(form);
        });

        Assert.Equal(RequestFormState.AddedToStock, (await GetRequiredService<IRequestFormRepository>().GetAsync(form.Id)).State);
        Assert.Equal(10, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);
    }

    [Fact]
    public async Task A_form_with_a_business_key_is_linked_to_its_business_once_and_one_without_or_deleted_is_not()
    {
        var forms = GetRequiredService<IRequestFormRepository>();
        var deleted = await InsertFormAsync();
        // This form carries a business key but is deleted, so it must produce no link.
        deleted.LinkBusiness(RequestFormBusinessType.WorkOrder, "WO-8");
        await forms.DeleteAsync(deleted);
        var linked = new RequestForm(Guid.NewGuid(), "for WO-7", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Ready, RequestFormType.Take) { Batch = "R7" };
        linked.LinkBusiness(RequestFormBusinessType.WorkOrder, "WO-7", "pump repair");

        await forms.InsertAsync(linked);
        // Updating a form that is already linked must not add a second link.
        await forms.UpdateAsync(linked);

        var link = Assert.Single(await GetRequiredService<IBusinessLinkRepository>().GetListAsync());
        // The link's title is the form's batch, not its title.
        Assert.Equal((linked.Id.ToString(), BusinessLinkBusinessType.RequestForm, "R7"), (link.EntityId, link.EntityType, link.EntityTitle));
        Assert.Equal(("WO-7", BusinessLinkBusinessType.WorkOrder), (link.BusinessId, link.BusinessType));
    }
}
