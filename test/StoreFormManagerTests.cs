/*
 * Drives the store form manager through receipts, issues, stock checks, takes linked to request
 * forms, asset-coded lines, cancellation and batch numbering. Each test then checks SKU
 * quantities, inventory ledger lines, per-product snapshots, request form progress, business links
 * or published asset events. Forms are built in memory with NewForm and Line, saved through
 * CreateAsync inside a unit of work, and read back through repositories. Line objects are kept
 * because the save fills in their SKU id and their before and after quantities. Asset events
 * collect in a shared list through a handler registered as a singleton.
 */
using Jalrinix.SparePartManagement.BusinessLinking;
using Jalrinix.SparePartManagement.Inventories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStocks.Etos;
using Jalrinix.SparePartManagement.RequestFormItems;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.EventBus.Distributed;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreFormManagerTests : SparePartManagementTestBase
{
    /// <summary>
    /// AssetEventHandler fills this list in arrival order; field initializers run before any base
    /// constructor, so the list already exists when ConfigureServices runs.
    /// </summary>
    private readonly List<ProductStoreEtoBase> _assetEvents = new();

    /// <summary>
    /// Registers this handler instance, so every asset event it receives ends up in this test's
    /// list.
    /// </summary>
    protected override void ConfigureServices(IServiceCollection services) =>
        services.AddSingleton(new AssetEventHandler(_assetEvents));

    private IStoreFormManager Manager => GetRequiredService<IStoreFormManager>();

    private static StoreForm NewForm(StoreFormType type, Guid? requestFormId = null) =>
        new(Guid.NewGuid(), type.ToString(), Guid.NewGuid().ToString("N"), type, Guid.NewGuid(), "operator", DateTime.Now, requestFormId: requestFormId);

    /// <summary>
    /// Adds the line to the form's Items and returns it; receipt lines given no skuId get a SKU
    /// during the save, and numBefore is the quantity a check line counts against.
    /// </summary>
    private static StoreFormItem Line(StoreForm form, Guid productId, Guid roomId, decimal num, Guid? shelfId = null, Guid? skuId = null, decimal? numBefore = null, string assetCodes = null)
    {
        var line = new StoreFormItem(Guid.NewGuid(), form.Id, productId, roomId, num, numBefore, skuId, shelfId) { AssetCodes = assetCodes };
        form.Items.Add(line);
        return line;
    }

    /// <summary>
    /// Runs CreateAsync with insert set inside a unit of work, passing requestFormIsCompleted
    /// through for the request form test.
    /// </summary>
    private async Task<StoreForm> SaveAsync(StoreForm form, bool requestFormIsCompleted = false)
    {
        await WithUnitOfWorkAsync(() => Manager.CreateAsync(form, requestFormIsCompleted, insert: true));
        return form;
    }

    /// <summary>
    /// Projects every inventory ledger row into a tuple so tests can compare whole sequences.
    /// </summary>
    private async Task<List<(string Batch, Guid ProductId, InventoryOperate Operate, decimal Num)>> LedgerAsync() =>
        (await GetRequiredService<IInventoryRepository>().GetListAsync(x => true)).Select(x => (x.Batch, x.ProductId, x.OperateType, x.Num)).ToList();

    /// <summary>
    /// skuId must have a value; a null one throws before any lookup.
    /// </summary>
    private async Task<decimal> SkuNumAsync(Guid? skuId) => (await GetRequiredService<IProductSkuRepository>().GetAsync(skuId!.Value)).Num;

    [Fact]
    public async Task In_and_out_forms_write_one_ledger_line_and_one_snapshot_per_product()
    {
        var (room, shelf) = await CreateRoomAsync();
        var (bearing, seal) = (await CreateProductAsync(), await CreateProductAsync("seal"));
        var receipt = NewForm(StoreFormType.InStore);
        var first = Line(receipt, bearing.Id, room.Id, 4, shelf.Id);
        // Same product, room and shelf as the first line, so it lands on the same SKU: the first
        // line goes from 0 to 4 and this one from 4 to 10.
        var second = Line(receipt, bearing.Id, room.Id, 6, shelf.Id);
        Line(receipt, seal.Id, room.Id, 5, shelf.Id);
        await SaveAsync(receipt);
        var issue = NewForm(StoreFormType.TakeDirect);
        // Issues 3 from that SKU, leaving 10 minus 3, which is 7.
        Line(issue, bearing.Id, room.Id, 3, skuId: first.ProductSkuId);
        await SaveAsync(issue);

        Assert.Equal((first.ProductSkuId, 0m, 4m, 4m, 10m), (second.ProductSkuId, first.BeforeNum, first.AfterNum, second.BeforeNum, second.AfterNum));
        Assert.Equal(7, await SkuNumAsync(first.ProductSkuId));
        // Ledger lines are summed per product and form, so the two bearing receipt lines make a
        // single INSTORE line of 10.
        Assert.Equal(new[] { (receipt.Batch, bearing.Id, InventoryOperate.INSTORE, 10m), (receipt.Batch, seal.Id, InventoryOperate.INSTORE, 5m), (issue.Batch, bearing.Id, InventoryOperate.OUT_OF_STOCK, 3m) },
            (await LedgerAsync()).OrderBy(x => x.Operate).ThenByDescending(x => x.Num));
        var snapshots = await GetRequiredService<IStoreFormProductSnapshootRespository>().GetListAsync();
        // Snapshots hold before, current and after per form and product, so the issue shows 10, 3
        // and 7; both sides are sorted by text so order does not matter.
        Assert.Equal(new[] { (receipt.Id, bearing.Id, 0m, 10m, 10m), (receipt.Id, seal.Id, 0m, 5m, 5m), (issue.Id, bearing.Id, 10m, 3m, 7m) }.OrderBy(x => x.ToString()),
            snapshots.Select(x => (x.FormId, x.ProductId, x.BeforeNum, x.CurrentNum, x.AfterNum)).OrderBy(x => x.ToString()));
    }

    [Fact]
    public async Task A_check_form_sets_counted_quantities_and_writes_in_out_or_counting_lines()
    {
        var (room, shelf) = await CreateRoomAsync();
        var products = new[] { await CreateProductAsync("a"), await CreateProductAsync("b"), await CreateProductAsync("c") };
        var skuIds = new List<Guid?>();
        foreach (var product in products)
        {
            // Stocks each product with 10 on its own SKU and keeps the SKU ids for the check
            // lines.
            skuIds.Add((await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 10, shelf.Id)).ProductSkuId);
        }

        var check = NewForm(StoreFormType.Check);
        // The three lines count 12, 7 and 10, each against 10 before.
        var up = Line(check, products[0].Id, room.Id, 12, skuId: skuIds[0], numBefore: 10);
        var down = Line(check, products[1].Id, room.Id, 7, skuId: skuIds[1], numBefore: 10);
        var same = Line(check, products[2].Id, room.Id, 10, skuId: skuIds[2], numBefore: 10);
        await SaveAsync(check);

        Assert.Equal(new[] { 12m, 7m, 10m }, new[] { await SkuNumAsync(skuIds[0]), await SkuNumAsync(skuIds[1]), await SkuNumAsync(skuIds[2]) });
        // The check sets each SKU to the counted value, and the unchanged line keeps a null
        // AfterNum.
        Assert.Equal(new decimal?[] { 10, 12, 10, 7, null }, new[] { up.BeforeNum, up.AfterNum, down.BeforeNum, down.AfterNum, same.AfterNum });
        // The ledger Num is the counted quantity, not the difference: 12 as StoreIn, 7 as StoreOut
        // and 10 as Counting.
        Assert.Equal(new[] { (products[0].Id, InventoryOperate.StoreIn, 12m), (products[1].Id, InventoryOperate.StoreOut, 7m), (products[2].Id, InventoryOperate.Counting, 10m) },
            (await LedgerAsync()).Where(x => x.Batch == check.Batch).OrderBy(x => x.Operate).Select(x => (x.ProductId, x.Operate, x.Num)));
        var snapshots = await GetRequiredService<IStoreFormProductSnapshootRespository>().GetListAsync(x => x.FormId == check.Id);
        Assert.Equal(new[] { (10m, 12m), (10m, 7m), (10m, 10m) }, products.Select(p => snapshots.Single(x => x.ProductId == p.Id)).Select(x => (x.BeforeNum, x.AfterNum)));
    }

    [Fact]
    public async Task Issue_and_check_out_lines_without_a_sku_are_refused()
    {
        var (room, _) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        var issue = NewForm(StoreFormType.Take);
        Line(issue, product.Id, room.Id, 1);
        var check = NewForm(StoreFormType.Check);
        // Counting 1 against 2 before is a decrease, and like the take line above it has no SKU to
        // draw from.
        Line(check, product.Id, room.Id, 1, numBefore: 2);

        foreach (var form in new[] { issue, check })
        {
            var error = await Assert.ThrowsAsync<BusinessException>(() => SaveAsync(form));
            Assert.Equal("SparePartManagement:00002", error.Code);
        }
    }

    [Fact]
    public async Task Take_forms_advance_their_request_form_to_completed_and_link_to_it()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        var skuId = (await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 20, shelf.Id)).ProductSkuId;
        var requests = GetRequiredService<IRequestFormRepository>();
        async Task<RequestForm> RequestAsync(decimal num)
        {
            // A one-line request already Reviewed, with Batch R1, which the business links must
            // copy.
            var request = new RequestForm(Guid.NewGuid(), "take", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Reviewed, RequestFormType.Take) { Batch = "R1" };
            request.Items.Add(new RequestFormItem(Guid.NewGuid(), product.Id, request.Id, room.Id, null, null, null, num));
            return await requests.InsertAsync(request);
        }
        async Task<StoreForm> TakeAsync(RequestForm request, decimal num, bool forceCompletion = false)
        {
            var take = NewForm(StoreFormType.Take, request.Id);
            Line(take, product.Id, room.Id, num, skuId: skuId);
            // forceCompletion is passed as requestFormIsCompleted when saving.
            return await SaveAsync(take, forceCompletion);
        }
        async Task<(decimal, RequestFormItemStatus, RequestFormState)> StateAsync(RequestForm request)
        {
            var stored = await requests.GetAsync(request.Id);
            var item = stored.Items.Single();
            return (item.CompletedNum, item.Status, stored.State);
        }

        var request = await RequestAsync(5);
        var first = await TakeAsync(request, 3);
        // Taking 3 of 5 records partial progress and leaves the form Reviewed.
        Assert.Equal((3m, RequestFormItemStatus.Part, RequestFormState.Reviewed), await StateAsync(request));
        var second = await TakeAsync(request, 2);
        // The second take of 2 reaches 5, so the item becomes Full and the form Completed.
        Assert.Equal((5m, RequestFormItemStatus.Full, RequestFormState.Completed), await StateAsync(request));
        var forced = await RequestAsync(5);
        await TakeAsync(forced, 1, forceCompletion: true);
        // Forced completion closes the form after 1 of 5, while the item stays Part.
        Assert.Equal((1m, RequestFormItemStatus.Part, RequestFormState.Completed), await StateAsync(forced));

        var links = await GetRequiredService<IBusinessLinkRepository>().GetListAsync(x => x.BusinessId == request.Id.ToString());
        // There is one link per take form on the first request, holding the form id and batch on
        // one side and the request's title and batch R1 on the other.
        Assert.Equal(new[] { first, second }.Select(f => (f.Id.ToString(), BusinessLinkBusinessType.StoreForm, BusinessLinkBusinessType.RequestForm, f.Batch, "take", "R1")).OrderBy(x => x.Item1),
            links.Select(x => (x.EntityId, x.EntityType, x.BusinessType, x.EntityTitle, x.BusinessTitle, x.BusinessCode)).OrderBy(x => x.EntityId));
    }

    [Fact]
    public async Task Lines_with_asset_codes_publish_asset_in_and_out_events_with_the_room_position()
    {
        var (room, shelf) = await CreateRoomAsync();
        // Every published asset carries the room's Position, shown below as code@position.
        room.Position = "hall 1";
        await GetRequiredService<IStoreRoomRepository>().UpdateAsync(room);
        var (product, other) = (await CreateProductAsync(), await CreateProductAsync("seal"));
        var receipt = NewForm(StoreFormType.InStore);
        var line = Line(receipt, product.Id, room.Id, 2, shelf.Id, assetCodes: "A1,A2");
        // A line without asset codes publishes nothing, so this receipt produces a single in
        // event.
        var otherLine = Line(receipt, other.Id, room.Id, 1, shelf.Id);
        await SaveAsync(receipt);
        var issue = NewForm(StoreFormType.Take);
        Line(issue, product.Id, room.Id, 1, skuId: line.ProductSkuId, assetCodes: "A1");
        await SaveAsync(issue);
        // A plain receipt without codes, which adds no event.
        await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 1, shelf.Id);

        Assert.Equal(new[] { ("ProductInStoreEto", "A1@hall 1,A2@hall 1"), ("ProductOutStoreEto", "A1@hall 1") },
            _assetEvents.Select(x => (x.GetType().Name, string.Join(",", x.Assets.Select(a => $"{a.Code}@{a.Position}")))));
        // Issuing A1 removes it from the SKU's codes, leaving A2.
        Assert.Equal("A2", (await GetRequiredService<IProductSkuRepository>().GetAsync(line.ProductSkuId!.Value)).AssetCodes);

        var check = NewForm(StoreFormType.Check);
        // Counting down from 2 to 1 with A2 publishes an out event, and the other product counted
        // up from 1 to 2 with A4 publishes an in event.
        Line(check, product.Id, room.Id, 1, skuId: line.ProductSkuId, numBefore: 2, assetCodes: "A2");
        Line(check, other.Id, room.Id, 2, skuId: otherLine.ProductSkuId, numBefore: 1, assetCodes: "A4");
        await SaveAsync(check);
        // Skip(2) drops the events from earlier forms; the in event is expected first even though
        // the out line was added first.
        Assert.Equal(new[] { ("ProductInStoreEto", "A4@hall 1"), ("ProductOutStoreEto", "A2@hall 1") },
            _assetEvents.Skip(2).Select(x => (x.GetType().Name, string.Join(",", x.Assets.Select(a => $"{a.Code}@{a.Position}")))));
    }

    [Fact]
    public async Task Cancel_reverses_a_transfer_or_repair_form_its_request_form_and_invalidates_its_ledger_lines()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        // A receipt of 10, of a form type that can be cancelled, unlike InStore below.
        var receipt = NewForm(StoreFormType.转储入库);
        var line = Line(receipt, product.Id, room.Id, 10, shelf.Id);
        await SaveAsync(receipt);
        var request = new RequestForm(Guid.NewGuid(), "repair", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Completed, RequestFormType.Take);
        // The request is already Completed and its item fully taken, 4 of 4, so the cancel has
        // progress to undo.
        request.Items.Add(new RequestFormItem(Guid.NewGuid(), product.Id, request.Id, null, null, null, null, 4).AddCompletedNum(4).UpdateStatusByCompletedNum());
        await GetRequiredService<IRequestFormRepository>().InsertAsync(request);
        var issue = NewForm(StoreFormType.维修出库, request.Id);
        Line(issue, product.Id, room.Id, 4, skuId: line.ProductSkuId);
        await SaveAsync(issue);
        var user = Guid.NewGuid();

        // Cancelling the issue returns its 4 to the SKU, taking it from 6 back to 10, and resets
        // the request item to 0 and None and the form to Reviewed.
        await WithUnitOfWorkAsync(() => Manager.CancelAsync(issue.Id, user));
        Assert.Equal(10, await SkuNumAsync(line.ProductSkuId));
        var reopened = await GetRequiredService<IRequestFormRepository>().GetAsync(request.Id);
        Assert.Equal((0m, RequestFormItemStatus.None, RequestFormState.Reviewed), (reopened.Items.Single().CompletedNum, reopened.Items.Single().Status, reopened.State));
        // Cancelling the receipt then removes its 10, leaving 0.
        await WithUnitOfWorkAsync(() => Manager.CancelAsync(receipt.Id, user));
        Assert.Equal(0, await SkuNumAsync(line.ProductSkuId));

        var forms = await GetRequiredService<IStoreFormRepository>().GetListAsync(x => true);
        // Both forms end up invalid with the cancelling user recorded, and cancelling adds no new
        // form.
        Assert.All(forms, x => Assert.Equal((true, user), (x.IsInvalid, x.CancelUserId!.Value)));
        Assert.Equal(2, forms.Count);
        // Every ledger line of both forms ends up invalid.
        Assert.All(await GetRequiredService<IInventoryRepository>().GetListAsync(x => true), x => Assert.True(x.IsInvalid));
    }

    [Fact]
    public async Task Cancel_is_refused_for_other_form_types_and_for_lines_without_a_sku()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        var receipt = await RunStoreFormAsync(StoreFormType.InStore, product.Id, room.Id, 10, shelf.Id);
        var noSku = NewForm(StoreFormType.转储入库);
        Line(noSku, product.Id, room.Id, 1, shelf.Id);
        // Inserted straight through the repository rather than the manager, so its line never gets
        // a SKU.
        await GetRequiredService<IStoreFormRepository>().InsertAsync(noSku);

        foreach (var formId in new[] { receipt.FormId, noSku.Id })
        {
            // The InStore form and the line without a SKU are both refused with the same code, and
            // the stock stays at 10.
            var error = await Assert.ThrowsAsync<BusinessException>(() => Manager.CancelAsync(formId, Guid.NewGuid()));
            Assert.Equal("SparePartManagement:00017", error.Code);
        }
        Assert.Equal(10, await SkuNumAsync(receipt.ProductSkuId));
    }

    [Fact]
    public async Task Batch_numbers_count_the_forms_of_the_day()
    {
        var today = DateTime.Now.ToString("yyyyMMdd");
        // The batch is SF, then the day as yyyyMMdd, then a four-digit counter one past the day's
        // form count; with no forms it is 0001, and asking adds no form.
        Assert.Equal($"SF{today}0001", await Manager.NextBatchAsync());

        await GetRequiredService<IStoreFormRepository>().InsertAsync(NewForm(StoreFormType.InStore));
        await GetRequiredService<IStoreFormRepository>().InsertAsync(NewForm(StoreFormType.Take));

        // Two forms are stored today, so the counter becomes 3.
        Assert.Equal($"SF{today}0003", await Manager.NextBatchAsync());
    }

    /// <summary>
    /// Handles both asset event types and appends each one to the shared list in arrival order, so
    /// tests can check type, codes and order.
    /// </summary>
    private class AssetEventHandler : IDistributedEventHandler<ProductInStoreEto>, IDistributedEventHandler<ProductOutStoreEto>
    {
        private readonly List<ProductStoreEtoBase> _received;

        public AssetEventHandler(List<ProductStoreEtoBase> received) => _received = received;

        public Task HandleEventAsync(ProductInStoreEto eventData) => Add(eventData);

        public Task HandleEventAsync(ProductOutStoreEto eventData) => Add(eventData);

        private Task Add(ProductStoreEtoBase eventData)
        {
            _received.Add(eventData);
            return Task.CompletedTask;
        }
    }
}
