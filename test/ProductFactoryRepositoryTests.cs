/*
 * Checks the factory repository's multi-field text filter with sorting and paging, a phone-number
 * counter, and that an untracked read returns a copy detached from the tracked entity.
 */
using Jalrinix.SparePartManagement.ProductFactories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductFactoryRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_counts_and_reads_a_factory_untracked()
    {
        var repository = GetRequiredService<IProductFactoryRepository>();
        var acme = await repository.InsertAsync(new ProductFactory(Guid.Empty, "Acme", "F01", "Harbour Rd", "Ann", "555-1"));
        await repository.InsertAsync(new ProductFactory(Guid.Empty, "Bolt Works", "F02", "Acme Park", "Ben", "555-2"));
        await repository.InsertAsync(new ProductFactory(Guid.Empty, "Cogs", "F03", "Mill Lane", "Cy", "777-3"));

        // "Acme" matches the first factory by name and the second by address. Descending name
        // order puts Bolt Works first, and a page size of one keeps only it.
        var page = await repository.GetListAsync(filterText: "Acme", sorting: "FactoryName desc", maxResultCount: 1);

        Assert.Equal("Bolt Works", Assert.Single(page).FactoryName);
        Assert.Equal(2, await repository.GetCountAsync(filterText: "Acme"));
        // Only the two numbers starting with 555 match; 777-3 does not.
        Assert.Equal(2, await repository.GetCountAsync(tel: "555"));

        // Changing the untracked copy must leave the instance returned by GetAsync unchanged.
        var copy = await repository.FindNoTrackingAsync(acme.Id);
        copy.FactoryName = "changed";
        Assert.Equal("Acme", (await repository.GetAsync(acme.Id)).FactoryName);
    }
}
