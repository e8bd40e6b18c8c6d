/*
 * Checks the SKU manager's stock movements. In-store finds an existing SKU by id or by shelf and
 * date, or creates one, and stacks quantities and asset codes. Out-store reduces stock and removes
 * issued asset codes, and stock checks overwrite the quantity with the counted one. A planner
 * picks SKUs for an issue. Each movement returns the SKU together with its quantity before the
 * change, and the assertions trace these numbers from call to call.
 */
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Volo.Abp;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductSkuManagerTests : SparePartManagementTestBase
{
    private IProductSkuManager Manager => GetRequiredService<IProductSkuManager>();

    /// <summary>
    /// Fills the two Guid arguments after num with random values and passes the other values
    /// through.
    /// </summary>
    private Task<ProductSku> CreateSkuAsync(Guid productId, Guid roomId, decimal num, Guid? shelfId, DateTime? date = null, string? assetCodes = null) =>
        Manager.CreateAsync(productId, roomId, num, Guid.NewGuid(), Guid.NewGuid(), date, shelfId, assetCodes);

    [Fact]
    public async Task In_store_by_key_finds_or_creates_the_sku_by_id_or_shelf_and_needs_one_of_them()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        // Kept fixed so that a later call with the same shelf and date finds the same SKU.
        var date = new DateTime(2024, 1, 1);

        // No id, so a SKU is created from the shelf. Its quantity before is 0, and it takes the
        // asset codes "A1".
        var (sku, before) = await Manager.InStoreAsync(null, product.Id, room.Id, 10, Guid.NewGuid(), Guid.NewGuid(), date, shelf.Id, "A1");
        Assert.Equal((0m, 10m, "A1"), (before, sku.Num, sku.AssetCodes));
        // The same product, room, shelf and date find the first SKU. The quantity goes 10+5=15 and
        // the codes are joined as "A1,A2".
        var same = await Manager.InStoreAsync(null, product.Id, room.Id, 5, Guid.NewGuid(), Guid.NewGuid(), date, shelf.Id, "A2");
        Assert.Equal((sku.Id, 10m, 15m, "A1,A2"), (same.Sku.Id, same.BeforeNum, same.Sku.Num, same.Sku.AssetCodes));
        // Found by id without a shelf, so the quantity goes 15+3=18.
        var byId = await Manager.InStoreAsync(sku.Id, product.Id, room.Id, 3, Guid.NewGuid(), Guid.NewGuid());
        Assert.Equal((sku.Id, 15m, 18m), (byId.Sku.Id, byId.BeforeNum, byId.Sku.Num));
        // The same shelf without a date is a different batch, so a new SKU is created.
        var undated = await Manager.InStoreAsync(null, product.Id, room.Id, 2, Guid.NewGuid(), Guid.NewGuid(), null, shelf.Id);
        Assert.NotEqual(sku.Id, undated.Sku.Id);
        // The id takes precedence over the shelf. BeforeNum is 18, not the undated SKU's 2.
        var given = await Manager.InStoreAsync(sku.Id, product.Id, room.Id, 1, Guid.NewGuid(), Guid.NewGuid(), null, shelf.Id);
        Assert.Equal((sku.Id, 18m), (given.Sku.Id, given.BeforeNum));

        // With neither an id nor a shelf there is nothing to find or create, so error 00011 is
        // expected.
        var error = await Assert.ThrowsAsync<BusinessException>(() =>
            Manager.InStoreAsync(null, product.Id, room.Id, 1, Guid.NewGuid(), Guid.NewGuid()));
        Assert.Equal("SparePartManagement:00011", error.Code);
    }

    [Fact]
    public async Task In_store_by_form_line_uses_its_sku_or_its_shelf_copies_its_batch_fields_and_needs_one_of_them()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        // Every line carries a unit price and a weight, so the test can check that both are copied
        // onto a newly created SKU.
        StoreFormItem Line(decimal num, Guid? shelfId = null, Guid? skuId = null) =>
            new(Guid.NewGuid(), Guid.NewGuid(), product.Id, room.Id, num, productSkuId: skuId, shelfId: shelfId) { UnitPrice = 2.5m, Weight = 1.5f };

        var (sku, _) = await Manager.InStoreAsync(Line(4, shelf.Id));
        Assert.Equal((4m, 2.5m, 1.5f), (sku.Num, sku.UnitPrice, sku.Weight));
        // A shelf-only line matches the existing SKU, so the quantity goes 4+6=10.
        var byShelf = await Manager.InStoreAsync(Line(6, shelf.Id));
        Assert.Equal((sku.Id, 4m, 10m), (byShelf.Sku.Id, byShelf.BeforeNum, byShelf.Sku.Num));
        // A line with the SKU id adds to that SKU: 10+1=11.
        var bySku = await Manager.InStoreAsync(Line(1, skuId: sku.Id));
        Assert.Equal((sku.Id, 10m, 11m), (bySku.Sku.Id, bySku.BeforeNum, bySku.Sku.Num));

        var error = await Assert.ThrowsAsync<BusinessException>(() => Manager.InStoreAsync(Line(1)));
        Assert.Equal("SparePartManagement:00011", error.Code);
    }

    [Fact]
    public async Task Out_store_takes_the_quantity_and_the_asset_codes_issued()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        var sku = await CreateSkuAsync(product.Id, room.Id, 5, shelf.Id, assetCodes: "A1,A2,A3");

        // Issues 2 of 5 together with the asset codes A1 and A3.
        var (after, before) = await Manager.OutStoreAsync(sku.Id, 2, Guid.NewGuid(), Guid.NewGuid(), "A1,A3");

        // The quantity goes 5-2=3, and of "A1,A2,A3" only "A2" remains.
        Assert.Equal((5m, 3m, "A2"), (before, after.Num, after.AssetCodes));
        Assert.Equal(3, (await GetRequiredService<IProductSkuRepository>().GetAsync(sku.Id)).Num);
    }

    [Fact]
    public async Task Stock_checks_set_the_counted_quantity_and_a_check_out_above_the_stock_is_refused()
    {
        var (room, shelf) = await CreateRoomAsync();
        var product = await CreateProductAsync();
        var sku = await CreateSkuAsync(product.Id, room.Id, 10, shelf.Id);

        // A check sets the counted quantity instead of adding, so 10 becomes 12, not 22.
        var up = await Manager.CheckInStoreAsync(sku.Id, product.Id, room.Id, 12, Guid.NewGuid(), Guid.NewGuid());
        Assert.Equal((10m, 12m), (up.BeforeNum, up.Sku.Num));
        var down = await Manager.CheckOutStoreAsync(sku.Id, 7, Guid.NewGuid(), Guid.NewGuid());
        Assert.Equal((12m, 7m), (down.BeforeNum, down.Sku.Num));
        // After this line the SKU holds 9, so the first number is the counted quantity. The 7
        // matches the stored quantity before the check.
        var line = new StoreFormItem(Guid.NewGuid(), Guid.NewGuid(), product.Id, room.Id, 9, 7, sku.Id) { UnitPrice = 3m };
        var byLine = await Manager.CheckInStoreAsync(line);
        Assert.Equal((7m, 9m, 3m), (byLine.BeforeNum, byLine.Sku.Num, byLine.Sku.UnitPrice));

        // The 20 here exceeds the stored 9. The refusal leaves the persisted quantity at 9.
        var tooMany = new StoreFormItem(Guid.NewGuid(), Guid.NewGuid(), product.Id, room.Id, 12, 20, sku.Id);
        var error = await Assert.ThrowsAsync<BusinessException>(() => Manager.CheckOutStoreAsync(tooMany));
        Assert.Equal("SparePartManagement:00001", error.Code);
        Assert.Equal(9, (await GetRequiredService<IProductSkuRepository>().GetAsync(sku.Id)).Num);
    }

    [Fact]
    public async Task Try_out_store_plans_oldest_date_then_largest_pile_first_and_reports_the_shortfall()
    {
        var (room, shelf) = await CreateRoomAsync("S01");
        var (otherRoom, otherShelf) = await CreateRoomAsync("S02");
        var secondShelf = await GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(new StoreRoomArea(Guid.NewGuid(), room.Id, "S01-B"));
        var product = await CreateProductAsync();
        // In room S01: newer holds 5 from 2021, small holds 3 from 2020, and large holds 4 from
        // 2020 on a second shelf. The other room's 100 and the other product's 50 must not be
        // picked.
        var newer = await CreateSkuAsync(product.Id, room.Id, 5, shelf.Id, new DateTime(2021, 1, 1));
        var small = await CreateSkuAsync(product.Id, room.Id, 3, shelf.Id, new DateTime(2020, 1, 1));
        var large = await CreateSkuAsync(product.Id, room.Id, 4, secondShelf.Id, new DateTime(2020, 1, 1));
        await CreateSkuAsync(product.Id, otherRoom.Id, 100, otherShelf.Id, new DateTime(2019, 1, 1));
        await CreateSkuAsync((await CreateProductAsync("seal")).Id, room.Id, 50, shelf.Id);

        // The oldest date comes first, and among equal dates the larger pile comes first: large 4,
        // then small 3, then newer covers the last 3 of 10.
        var covered = await Manager.TryOutStoreAsync(product.Id, room.Id, 10);
        Assert.Equal(new[] { (large.Id, 4m), (small.Id, 3m), (newer.Id, 3m) }, covered.SkuOutNums.Select(x => (x.ProductSku.Id, x.Num)));
        Assert.Equal(0, covered.RemainNum);

        // All of room S01 gives 4+3+5=12, which leaves 20-12=8 short.
        var shortOf = await Manager.TryOutStoreAsync(product.Id, room.Id, 20);
        Assert.Equal(new[] { 4m, 3m, 5m }, shortOf.SkuOutNums.Select(x => x.Num));
        Assert.Equal(8, shortOf.RemainNum);

        // Sums this product across rooms: 5+3+4+100=112. The seal SKU is not counted.
        Assert.Equal(112, await Manager.GetTotalStockAsync(product.Id));
    }
}
