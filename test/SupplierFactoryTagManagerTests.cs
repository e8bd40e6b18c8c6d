/*
 * Tests the supplier, product factory and tag managers: create, find-or-create by exact name, and
 * update. It includes what happens to fields left out of an update and to unknown ids.
 */
using Jalrinix.SparePartManagement.ProductFactories;
using Jalrinix.SparePartManagement.Suppliers;
using Jalrinix.SparePartManagement.Tags;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class SupplierFactoryTagManagerTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Suppliers_are_created_found_by_exact_name_and_updated()
    {
        var manager = GetRequiredService<SupplierManager>();
        var acme = await manager.CreateAsync("Acme", "S01", "Dock 1", "Ann", "555-1");

        // The lookup matches the name exactly and is case-sensitive, so "acme" creates a second
        // supplier.
        Assert.Equal(acme.Id, (await manager.CreareIfNotContainesAsync("Acme")).Id);
        Assert.NotEqual(acme.Id, (await manager.CreareIfNotContainesAsync("acme")).Id);
        // Only the name and tel are passed, and the stored code is checked below to be null
        // afterwards, so fields left out are cleared rather than kept.
        await manager.UpdateAsync(acme.Id, "Acme Ltd", tel: "555-2");
        // Updating an unknown supplier returns null instead of throwing.
        Assert.Null(await manager.UpdateAsync(Guid.NewGuid(), "Nobody"));

        var repository = GetRequiredService<ISupplierRepository>();
        var stored = await repository.GetAsync(acme.Id);
        Assert.Equal(("Acme Ltd", null, "555-2"), (stored.SupplierName, stored.SupplierCode, stored.Tel));
        // Ordinal ordering puts uppercase before lowercase, so "Acme Ltd" comes before "acme".
        Assert.Equal(new[] { "Acme Ltd", "acme" }, (await repository.GetQueryableAsync()).Select(x => x.SupplierName).OrderBy(x => x, StringComparer.Ordinal));
    }

    [Fact]
    public async Task Factories_are_created_found_by_exact_name_and_updated()
    {
        var manager = GetRequiredService<ProductFactoryManager>();
        var acme = await manager.CreateAsync("Acme", "F01", "Harbour Rd", "Ann", "555-1");

        Assert.Equal(acme.Id, (await manager.CreateIfNotContainesAsync("Acme")).Id);
        // A trailing space makes a different name, so a new factory is created.
        Assert.NotEqual(acme.Id, (await manager.CreateIfNotContainesAsync("Acme ")).Id);
        await manager.UpdateAsync(acme.Id, "Acme Works", address: "Mill Lane");
        // Unlike suppliers and tags, a factory update with an unknown id throws
        // EntityNotFoundException.
        await Assert.ThrowsAsync<Volo.Abp.Domain.Entities.EntityNotFoundException>(() => manager.UpdateAsync(Guid.NewGuid(), "Nobody"));

        var repository = GetRequiredService<IProductFactoryRepository>();
        var stored = await repository.GetAsync(acme.Id);
        // The code and tel are left out of the update and come back null. The address passed in is
        // stored.
        Assert.Equal(("Acme Works", null, "Mill Lane", null), (stored.FactoryName, stored.FactoryCode, stored.Address, stored.Tel));
        Assert.Equal(new[] { "Acme ", "Acme Works" }, (await repository.GetQueryableAsync()).Select(x => x.FactoryName).OrderBy(x => x, StringComparer.Ordinal));
    }

    [Fact]
    public async Task Tags_are_created_and_updated()
    {
        var manager = GetRequiredService<TagManager>();
        var tag = await manager.CreateAsync(3, "pump");

        await manager.UpdateAsync(tag.Id, 4, "pumps");
        // Updating an unknown tag returns null, and no tag is created.
        Assert.Null(await manager.UpdateAsync(Guid.NewGuid(), 1, "valves"));

        var stored = Assert.Single(await GetRequiredService<ITagRepository>().GetQueryableAsync());
        // The single stored tag shows that the update changed the existing row in place.
        Assert.Equal((tag.Id, 4, "pumps"), (stored.Id, stored.UsageCount, stored.Name));
    }
}
