/*
 * Seeds three products with SKUs across two rooms and one shelf, then checks the product
 * repository's filters and counters, its expiry flags, its stock figures per room and per area,
 * and its totals computed from store forms. Expected values follow from the seed quantities listed
 * in the summary of SeedAsync and, in the second test, from the added forms.
 */
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStocks;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Jalrinix.SparePartManagement.Suppliers;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductRepositoryTests : SparePartManagementTestBase
{
    /// <summary>
    /// Shared between the seed and the assertions. xUnit builds a new test class instance for each
    /// test, so each test gets fresh ids.
    /// </summary>
    private readonly Guid _r1 = Guid.NewGuid(), _r2 = Guid.NewGuid(), _shelf = Guid.NewGuid(), _pump = Guid.NewGuid(), _seal = Guid.NewGuid(), _valve = Guid.NewGuid();

    [Fact]
    public async Task Finds_filters_pages_and_counts_products()
    {
        var products = await SeedAsync();

        // "pump" matches both "pump" and "pump seal", and Name desc puts "pump seal" first.
        Assert.Equal("pump seal", Assert.Single(await products.GetListAsync(filterText: "pump", sorting: "Name desc", maxResultCount: 1)).Name);
        // Ignoring empty stock leaves pump and seal. valve has no SKU.
        Assert.Equal(2, await products.GetCountAsync(ignoreEmptyStock: true));
        // Room 2 holds SKUs for pump (3) and seal (0), and the room count still includes the empty
        // one.
        Assert.Equal(2, await products.GetCountInRoomAsync(_r2));
        // QR-2 is the extra code added with AddQrCode, not the product's own qrCode.
        Assert.Equal(_pump, (await products.FindByQrCodeAsync("QR-2")).Id);
        Assert.Equal(_seal, Assert.Single(await products.GetChildrenAsync(_pump)).Id);
        (await products.FindByIdAndNoTracking(_pump)).Name = "changed";
        Assert.Equal("pump", (await products.GetAsync(_pump)).Name);

        // Only pump's room 1 SKU is expired: it was produced two years ago with a warranty of 1
        // year. Stock.TotalQuantity 8 comes from the stock manager's AddAsync, not from the SKUs.
        var expired = Assert.Single(await products.GetListWithNavigationPropertiesAsync(IsExpired: true));
        Assert.Equal("acme", expired.Supplier.SupplierName);
        Assert.Equal(8, expired.Stock.TotalQuantity);
        // StockWithRooms has one entry per room, ordered by room code: R1 holds 5 and R2 holds 3.
        Assert.Equal(new[] { 5m, 3m }, expired.StockWithRooms.OrderBy(r => r.Room.Code).Select(r => r.TotalQuantity));
        // pump's room 2 SKU was produced now with a warranty of 10 days, so it counts as close to
        // expiry. Room 1 holds only expired and undated SKUs.
        Assert.Equal(1, await products.GetCountWithNavigationPropertiesAsync(roomId: _r2, IsCloseExpired: true));
        Assert.Equal(0, await products.GetCountWithNavigationPropertiesAsync(roomId: _r1, IsCloseExpired: true));
    }

    [Fact]
    public async Task Computes_stock_and_form_figures()
    {
        var products = await SeedAsync();
        // An in-store form of 8, a take form of 3, and an invalid take form of 100 that must not
        // affect any figure. Each has one pump line in room 1.
        var inForm = await InsertAsync(Form(StoreFormType.InStore, 8));
        await InsertAsync(Form(StoreFormType.Take, 3));
        await InsertAsync(Form(StoreFormType.Take, 100).SetIsInvalid(true));
        // A snapshot tied to the in-store form; its AfterNum of 13 is read back below.
        await InsertAsync(new StoreFormProductSnapshoot(_pump, inForm.Id, 8, 13, 5));

        Assert.Equal(5, (await products.FindProductStockInRoomAsync(_pump, _r1)).TotalQuantity);
        // seal is pump's child, and its shelf SKU holds 2.
        Assert.Equal(2, Assert.Single(await products.GetChildrenStockInRoomAreaAsync(_pump, _shelf)).TotalQuantity);
        // valve has no SKU on the shelf, yet a row with 0 is still returned.
        Assert.Equal(0, (await products.GetProductStockInRoomAreaAsync(_valve, _shelf)).TotalQuantity);

        // valve and pump seal both have 0 in-store, and Name desc orders them valve, pump seal.
        // pump has 8 in-store and comes last.
        var withForms = await products.GetListWithFormsAsync(DateTime.Now.AddDays(-1), null, sorting: "InStoreCount, Name desc");
        Assert.Equal(new[] { "valve", "pump seal", "pump" }, withForms.Select(p => p.Product.Name));
        // The out-store count is 3, so the invalid form's 100 is left out.
        Assert.Equal((8m, 3m, 8m), (withForms[2].InStoreCount, withForms[2].OutStoreCount, withForms[2].TotalCount));
        Assert.Equal(13, withForms[2].FormItems.Single(f => f.Form.Id == inForm.Id).Snapshoots.Single().AfterNum);

        // P-1 selects pump. Only its room 1 SKU lies on an area; the room 2 SKU has no shelf.
        var details = Assert.Single(await products.GetListWithDetailsAsync(productCode: "P-1", includeStocks: true, includeStoreFromCount: true));
        Assert.Equal((_shelf, 5m), (Assert.Single(details.StockWithRoomAreas).RoomAreaId, details.StockWithRoomAreas[0].TotalQuantity));
        Assert.Equal(3, details.StoreFromCount.OutStoreCount);
        // Room 1 holds SKUs of pump and seal.
        Assert.Equal(2, await products.GetCountWithDetailsAsync(roomId: _r1));

        // In room 2, seal's zero SKU drops out, leaving only pump's.
        Assert.Equal("R2", Assert.Single(await products.GetListWithSkuAsync(ignoreEmptyStock: true, roomId: _r2)).ProductSku.Room.Code);
        // The non-empty SKUs are pump in R1, pump in R2 and seal in R1.
        Assert.Equal(3, await products.GetCountWithSkuAsync(ignoreEmptyStock: true));
    }

    /// <summary>pump: 5 expired on the shelf of room 1, 3 expiring in 10 days in room 2; seal: 2 on the shelf, 0 in room 2; valve: none.</summary>
    private async Task<IProductRepository> SeedAsync()
    {
        var supplier = await InsertAsync(new Supplier(Guid.NewGuid(), "acme"));
        await InsertAsync(new StoreRoom(_r1, "main", "R1", true, null));
        await InsertAsync(new StoreRoom(_r2, "spare", "R2", true, null));
        await InsertAsync(new StoreRoomArea(_shelf, _r1, "A1"));
        var products = GetRequiredService<IProductRepository>();
        await products.InsertAsync(new Product(_pump, "pump", "P-1", supplier.Id, qrCode: "QR-1").AddQrCode(new ProductQrCode(Guid.NewGuid(), _pump, "QR-2")));
        await products.InsertAsync(new Product(_seal, "pump seal", "P-2", parentId: _pump));
        await products.InsertAsync(new Product(_valve, "valve", "V-1"));
        // Sets the stock record to 8 on its own, separately from the SKU quantities inserted
        // below.
        await GetRequiredService<IProductStockManager>().AddAsync(_pump, 8);
        await InsertAsync(new ProductSku(Guid.NewGuid(), _pump, _r1, 5, 1, WarrantyTypes.Year, null, productionDate: DateTime.Now.AddYears(-2), shelfId: _shelf));
        await InsertAsync(new ProductSku(Guid.NewGuid(), _pump, _r2, 3, 10, WarrantyTypes.Day, null, productionDate: DateTime.Now));
        await InsertAsync(new ProductSku(Guid.NewGuid(), _seal, _r1, 2, shelfId: _shelf));
        await InsertAsync(new ProductSku(Guid.NewGuid(), _seal, _r2, 0));
        return products;
    }

    private StoreForm Form(StoreFormType type, decimal num)
    {
        var form = new StoreForm(Guid.NewGuid(), "form", "b", type, Guid.Empty, "op", DateTime.Now);
        // Every form carries a single pump line in room 1, which is why only pump gets form
        // figures.
        form.Items.Add(new StoreFormItem(Guid.NewGuid(), form.Id, _pump, _r1, num));
        return form;
    }

    /// <summary>
    /// Inserts any Guid-keyed entity through the generic repository resolved for its type.
    /// </summary>
    private Task<T> InsertAsync<T>(T entity) where T : class, IEntity<Guid> => GetRequiredService<IRepository<T, Guid>>().InsertAsync(entity);
}
