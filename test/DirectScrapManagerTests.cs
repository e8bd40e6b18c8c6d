using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Scrap;
using Jalrinix.SparePartManagement.StoreForms;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class DirectScrapManagerTests : SparePartManagementTestBase
{
    private async Task<(DirectScrap Scrap, Guid SkuId)> CreateScrapAsync(decimal stock, decimal scrapped)
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        var skuId = (await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, stock, shelf.Id)).ProductSkuId!.Value;
        var scrap = await GetRequiredService<IRepository<DirectScrap>>().InsertAsync(new DirectScrap(Guid.NewGuid()) { Title = "worn out" });
        await GetRequiredService<IRepository<DirectScrapItem>>().InsertAsync(
            new DirectScrapItem(Guid.NewGuid()) { DirectScrapId = scrap.Id, ProductSkuId = skuId, Num = scrapped, Remark = "broken" });
        return (scrap, skuId);
    }

    private async Task<List<StoreForm>> ScrapFormsAsync() =>
        await GetRequiredService<IStoreFormRepository>().GetListAsync(x => x.FormType == StoreFormType.Scrap);

    [Fact]
    public async Task Approving_a_scrap_issues_its_items_through_a_scrap_store_form()
    {
        var (scrap, skuId) = await CreateScrapAsync(10, 4);
        var auditor = Guid.NewGuid();

        await GetRequiredService<IDirectScrapManager>().AuditAsync(scrap.Id, ProcessInstanceResult.Approved, auditor);

        Assert.Equal(6, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);
        var form = Assert.Single(await ScrapFormsAsync());
        Assert.Equal(scrap.Id, form.DirectScrapId);
        Assert.Equal(auditor, form.OperatorId);
        var line = Assert.Single(form.Items);
        Assert.Equal((skuId, 4m, "broken"), (line.ProductSkuId!.Value, line.Num, line.Remark));
    }

    [Fact]
    public async Task A_rejected_scrap_makes_no_form_and_a_short_sku_refuses_the_approval()
    {
        var manager = GetRequiredService<IDirectScrapManager>();
        var (rejected, skuId) = await CreateScrapAsync(10, 4);
        await manager.AuditAsync(rejected.Id, ProcessInstanceResult.Rejected, null);
        Assert.Empty(await ScrapFormsAsync());
        Assert.Equal(10, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);

        var (tooMuch, _) = await CreateScrapAsync(2, 5);
        var error = await Assert.ThrowsAsync<BusinessException>(() => manager.DirectPas(tooMuch.Id));
        Assert.Equal("SparePartManagement:00001", error.Code);
    }
}
