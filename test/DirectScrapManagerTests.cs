/*
 * Drives the direct-scrap manager over stock made by an in-store form. An approval or direct pass
 * issues the scrapped quantity through one Scrap store form. A rejection issues nothing, and too
 * little stock refuses the pass. A later revoke and re-approval issues nothing again. A lookup by
 * id also reaches another tenant's scrap without leaving the tenant filter off.
 */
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
    /// <summary>
    /// Brings `stock` units into a new room and shelf, takes the SKU that in-store form made, and
    /// stores a scrap whose single item scraps `scrapped` units of it with the remark "broken".
    /// </summary>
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

    /// <summary>
    /// Only forms of type Scrap are counted, so the in-store forms from setup never show up in
    /// these assertions.
    /// </summary>
    private async Task<List<StoreForm>> ScrapFormsAsync() =>
        await GetRequiredService<IStoreFormRepository>().GetListAsync(x => x.FormType == StoreFormType.Scrap);

    [Fact]
    public async Task Approving_a_scrap_issues_its_items_through_a_scrap_store_form()
    {
        var (scrap, skuId) = await CreateScrapAsync(10, 4);
        var auditor = Guid.NewGuid();

        await GetRequiredService<IDirectScrapManager>().AuditAsync(scrap.Id, ProcessInstanceResult.Approved, auditor);

        // 10 stocked minus 4 scrapped leaves 6 on the SKU.
        Assert.Equal(6, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);
        var form = Assert.Single(await ScrapFormsAsync());
        Assert.Equal(scrap.Id, form.DirectScrapId);
        // The auditor passed to AuditAsync becomes the operator of the scrap form.
        Assert.Equal(auditor, form.OperatorId);
        var line = Assert.Single(form.Items);
        Assert.Equal((skuId, 4m, "broken"), (line.ProductSkuId!.Value, line.Num, line.Remark));
    }

    [Fact]
    public async Task A_rejected_scrap_makes_no_form_and_a_short_sku_refuses_the_approval()
    {
        var manager = GetRequiredService<IDirectScrapManager>();
        var (rejected, skuId) = await CreateScrapAsync(10, 4);
        // With a rejection and no auditor, no form is made and the stock stays at 10.
        await manager.AuditAsync(rejected.Id, ProcessInstanceResult.Rejected, null);
        Assert.Empty(await ScrapFormsAsync());
        Assert.Equal(10, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);

        // Scrapping 5 from a stock of 2 must fail with this module's error code before any stock
        // is issued.
        var (tooMuch, _) = await CreateScrapAsync(2, 5);
        var error = await Assert.ThrowsAsync<BusinessException>(() => manager.DirectPas(tooMuch.Id));
        Assert.Equal("SparePartManagement:00001", error.Code);
    }

    [Fact]
    public async Task A_direct_pass_approves_the_scrap_and_issues_it_through_a_scrap_store_form()
    {
        var (scrap, skuId) = await CreateScrapAsync(10, 4);

        await GetRequiredService<IDirectScrapManager>().DirectPas(scrap.Id);

        // A direct pass sets the scrap's flow status to Pass and issues stock just as an approval
        // does.
        Assert.Equal(FlowStatus.Pass, (await GetRequiredService<IRepository<DirectScrap>>().GetAsync(x => x.Id == scrap.Id)).FlowStatus);
        Assert.Equal(6, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);
        Assert.Equal(scrap.Id, Assert.Single(await ScrapFormsAsync()).DirectScrapId);
    }

    [Fact]
    public async Task GetById_finds_a_scrap_of_another_tenant_and_restores_the_tenant_filter()
    {
        var scraps = GetRequiredService<IRepository<DirectScrap>>();
        var scrap = await scraps.InsertAsync(new DirectScrap(Guid.NewGuid()) { Title = "other tenant", TenantId = Guid.NewGuid() });
        // The scrap carries a tenant other than the current one, so the normal tenant filter hides
        // it.
        Assert.Null(await scraps.FindAsync(x => x.Id == scrap.Id));

        Assert.Equal(scrap.Id, (await GetRequiredService<DirectScrapManager>().GetById(scrap.Id)).Id);

        // Still hidden after GetById, so the lookup only turns the tenant filter off for its own
        // call.
        Assert.Null(await scraps.FindAsync(x => x.Id == scrap.Id));
    }

    [Fact]
    public async Task A_revoked_or_repeated_approval_of_a_passed_scrap_issues_nothing_again()
    {
        var manager = GetRequiredService<IDirectScrapManager>();
        var (scrap, skuId) = await CreateScrapAsync(10, 4);
        await manager.AuditAsync(scrap.Id, ProcessInstanceResult.Approved, null);

        // The stock stays at 6 and there is one form, so neither the revoke nor the second
        // approval of an already passed scrap issues anything.
        await manager.AuditAsync(scrap.Id, ProcessInstanceResult.Revoked, null);
        await manager.AuditAsync(scrap.Id, ProcessInstanceResult.Approved, null);

        Assert.Equal(6, (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId)).Num);
        Assert.Single(await ScrapFormsAsync());
    }
}
