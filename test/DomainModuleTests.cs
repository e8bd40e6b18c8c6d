/*
 * Starts the domain module in a real application with Autofac and reads two of its settings. This
 * checks that the module wires up and that its setting defaults are registered.
 */
using Jalrinix.SparePartManagement.Settings;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.SettingManagement;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class DomainModuleTests
{
    [Fact]
    public async Task Host_boots_the_module_and_reads_its_setting_defaults()
    {
        // Builds its own application rather than using the shared test base, so it exercises the
        // module's real startup path.
        using var application = await AbpApplicationFactory.CreateAsync<SparePartManagementDomainModule>(options => options.UseAutofac());
        await application.InitializeAsync();

        var settingManager = application.ServiceProvider.GetRequiredService<ISettingManager>();

        Assert.Equal("SB", await settingManager.GetOrNullForCurrentTenantAsync(SparePartManagementSettings.StoreBoxCodePrefix));
        Assert.Equal("100", await settingManager.GetOrNullForCurrentTenantAsync(SparePartManagementSettings.CheckForms.AutoSplitCheckFormsBaseCount));
    }
}
