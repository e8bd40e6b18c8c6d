// A host's part and no more: start the module with Autofac over the in-memory store, then run one
// flow through its managers. Data lives in memory for this run only.
using Jalrinix.SparePartManagement.MemoryDb;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStocks;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Guids;
using Volo.Abp.Uow;

// Starts the module and takes the services the whole flow shares. It then runs three steps, each
// in its own completed unit of work: create a product, receive stock onto a shelf, and issue part
// of it from the SKU that the receipt produced. Last, the SKU and the product's stock record are
// read back and printed.
using var application = await AbpApplicationFactory.CreateAsync<SparePartManagementMemoryDbModule>(options => options.UseAutofac());
await application.InitializeAsync();
var services = application.ServiceProvider;
var guids = services.GetRequiredService<IGuidGenerator>();
var storeForms = services.GetRequiredService<IStoreFormManager>();
var operatorId = guids.Create();

// Each call opens a new unit of work instead of joining an outer one. CompleteAsync publishes the
// events the unit held back and then runs its completion handlers, so returning without it leaves
// them unpublished when the unit is disposed.
async Task InUnitOfWorkAsync(Func<Task> action)
{
    using var uow = services.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true);
    await action();
    await uow.CompleteAsync();
}

// The default store room, and a shelf in it.
await services.GetRequiredService<IStoreRoomDataSeeder>().SeedAsync();
// Relies on the seeder having made a room with the default name; if none is found, room! lets the
// next line throw on room.Id.
var room = await services.GetRequiredService<IStoreRoomRepository>().FindAsync(x => x.Name == StoreRoom.DefaultStoreRoomName);
var shelf = await services.GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(new StoreRoomArea(guids.Create(), room!.Id, "A-01"));

// A product, checked for uniqueness first; its creation starts its stock record.
Product product = null!;
await InUnitOfWorkAsync(async () =>
{
    await services.GetRequiredService<IProductManager>().CheckProductAsync("Bearing 6204", "20x47x14");
    product = await services.GetRequiredService<IProductRepository>().InsertAsync(
        new Product(guids.Create(), "Bearing 6204", "P00001", specification: "20x47x14", unit: "pcs"));
});

// Receive 10 onto the shelf, then issue 3 through a take form.
StoreForm inForm = null!;
await InUnitOfWorkAsync(async () =>
{
    inForm = new StoreForm(guids.Create(), "入库单", await storeForms.NextBatchAsync(), StoreFormType.InStore, operatorId, "operator", DateTime.Now);
    inForm.Items.Add(new StoreFormItem(guids.Create(), inForm.Id, product.Id, room.Id, 10, shelfId: shelf.Id));
    await storeForms.CreateAsync(inForm, insert: true);
});
// The receipt line was built without a SKU, so this relies on CreateAsync having set its
// ProductSkuId; .Value throws if it is still null.
var skuId = inForm.Items.Single().ProductSkuId!.Value;
await InUnitOfWorkAsync(async () =>
{
    var takeForm = new StoreForm(guids.Create(), "领用出库单", await storeForms.NextBatchAsync(), StoreFormType.Take, operatorId, "operator", DateTime.Now);
    // Passing the receipt's SKU and the same shelf makes the take draw on the stock just received.
    takeForm.Items.Add(new StoreFormItem(guids.Create(), takeForm.Id, product.Id, room.Id, 3, productSkuId: skuId, shelfId: shelf.Id));
    await storeForms.CreateAsync(takeForm, insert: true);
});

var sku = await services.GetRequiredService<IProductSkuRepository>().GetAsync(skuId);
var stock = await services.GetRequiredService<IProductStockRepository>().FindByProductIdAsync(product.Id);
Console.WriteLine($"SKU {sku.Id} on shelf {shelf.AreaName} of {room.Name}: {sku.Num}");
// FindByProductIdAsync can return null, which prints as no stock record instead of failing.
Console.WriteLine(stock == null
    ? "Stock record: none"
    : $"Stock record: total {stock.TotalQuantity}, available {stock.AvailableQuantity}, locked {stock.LockedQuantity}");

await application.ShutdownAsync();
