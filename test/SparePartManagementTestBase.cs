using Jalrinix.SparePartManagement.MemoryDb;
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
}
