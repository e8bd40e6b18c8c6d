using Jalrinix.SparePartManagement.MemoryDb;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Uow;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

/// <summary>
/// Boots the module as a host does (SparePartManagementMemoryDbModule with Autofac), a fresh
/// application and in-memory store for every test.
/// </summary>
public abstract class SparePartManagementTestBase : IAsyncLifetime
{
    protected IAbpApplicationWithInternalServiceProvider Application { get; private set; } = null!;

    /// <summary>Configuration values ("Settings:…") a test needs before the host starts.</summary>
    protected virtual Dictionary<string, string?> Configuration => new();

    public async Task InitializeAsync()
    {
        Application = await AbpApplicationFactory.CreateAsync<SparePartManagementMemoryDbModule>(options =>
        {
            options.UseAutofac();
            options.Services.ReplaceConfiguration(new ConfigurationBuilder()
                .AddInMemoryCollection(Configuration).Build());
            ConfigureServices(options.Services);
        });
        await Application.InitializeAsync();
    }

    protected virtual void ConfigureServices(IServiceCollection services)
    {
    }

    public async Task DisposeAsync()
    {
        await Application.ShutdownAsync();
        Application.Dispose();
    }

    protected T GetRequiredService<T>() where T : notnull => Application.ServiceProvider.GetRequiredService<T>();

    /// <summary>Runs the action in a unit of work that completes, as an application service would.</summary>
    protected async Task WithUnitOfWorkAsync(Func<Task> action)
    {
        using var uow = GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true);
        await action();
        await uow.CompleteAsync();
    }

    /// <summary>A store room with one shelf.</summary>
    protected async Task<(StoreRoom Room, StoreRoomArea Shelf)> CreateRoomAsync(string code = "S01")
    {
        var room = await GetRequiredService<IStoreRoomRepository>().InsertAsync(new StoreRoom(Guid.NewGuid(), $"room {code}", code, true, code));
        var shelf = await GetRequiredService<IStoreRoomAreaRepository>().InsertAsync(new StoreRoomArea(Guid.NewGuid(), room.Id, $"{code}-A"));
        return (room, shelf);
    }

    /// <summary>A product, created in a unit of work as a host does (its stock record follows).</summary>
    protected async Task<Product> CreateProductAsync(string name = "bearing", Guid? categoryId = null)
    {
        Product product = null!;
        await WithUnitOfWorkAsync(async () =>
            product = await GetRequiredService<IProductRepository>().InsertAsync(new Product(Guid.NewGuid(), name, productCategoryId: categoryId)));
        return product;
    }

    /// <summary>Runs one store form of the given type with one line through StoreFormManager; returns the line.</summary>
    protected async Task<StoreFormItem> RunStoreFormAsync(StoreFormType type, Guid productId, Guid roomId, decimal num, Guid? shelfId = null, Guid? skuId = null)
    {
        var manager = GetRequiredService<IStoreFormManager>();
        StoreFormItem item = null!;
        await WithUnitOfWorkAsync(async () =>
        {
            var form = new StoreForm(Guid.NewGuid(), type.ToString(), await manager.NextBatchAsync(), type, Guid.NewGuid(), "operator", DateTime.Now);
            form.Items.Add(item = new StoreFormItem(Guid.NewGuid(), form.Id, productId, roomId, num, productSkuId: skuId, shelfId: shelfId));
            await manager.CreateAsync(form, insert: true);
        });
        return item;
    }
}
