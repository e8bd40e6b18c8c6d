using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.RequestFormItems;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreForms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class RequestFormManagerTests : SparePartManagementTestBase
{
    /// <summary>10 on a shelf of room S01, and a move request of 4 of them to a shelf of room S02.</summary>
    private async Task<(RequestForm Form, Guid SourceSkuId, Guid TargetShelfId)> CreateMoveAsync()
    {
        var (source, sourceShelf) = await CreateRoomAsync("S01");
        var (target, targetShelf) = await CreateRoomAsync("S02");
        var product = await CreateProductAsync();
        var skuId = (await RunStoreFormAsync(StoreFormType.InStore, product.Id, source.Id, 10, sourceShelf.Id)).ProductSkuId!.Value;
        var form = new RequestForm(Guid.NewGuid(), "move", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Reviewed, RequestFormType.MoveStore) { Batch = "R1" };
        form.Items.Add(new RequestFormItem(Guid.NewGuid(), product.Id, form.Id, source.Id, skuId, target.Id, targetShelf.Id, 4));
        await GetRequiredService<IRequestFormRepository>().InsertAsync(form);
        return (form, skuId, targetShelf.Id);
    }

    private async Task AssertMovedAsync(RequestForm form, Guid sourceSkuId, Guid targetShelfId)
    {
        var skus = GetRequiredService<IProductSkuRepository>();
        Assert.Equal(6, (await skus.GetAsync(sourceSkuId)).Num);
        Assert.Equal(4, Assert.Single(await skus.GetListAsync(shelfId: targetShelfId)).Num);
        var forms = await GetRequiredService<IStoreFormRepository>().GetListAsync(x => x.Batch.StartsWith("R1-"));
        Assert.Equal(new[] { StoreFormType.MoveStoreToOut, StoreFormType.MoveStoreToIn }, forms.OrderBy(x => x.Batch).Select(x => x.FormType));
        Assert.Equal(RequestFormState.Completed, (await GetRequiredService<IRequestFormRepository>().GetAsync(form.Id)).State);
    }

    [Fact]
    public async Task An_approved_move_stores_its_out_and_in_forms()
    {
        var (form, skuId, shelfId) = await CreateMoveAsync();

        await WithUnitOfWorkAsync(async () =>
        {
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
            form.IsAutoCompleted = true;
            form.SetState(RequestFormState.AddedToStock);
            await GetRequiredService<IRequestFormRepository>().UpdateAsync(form);
        });

        await AssertMovedAsync(form, skuId, shelfId);
    }
}
