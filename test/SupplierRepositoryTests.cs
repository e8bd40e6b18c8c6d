/*
 * Tests supplier list filtering, paging and counting, and checks that an untracked read returns a
 * copy whose changes are not saved.
 */
using Jalrinix.SparePartManagement.Suppliers;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class SupplierRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_counts_and_reads_a_supplier_untracked()
    {
        var repository = GetRequiredService<ISupplierRepository>();
        var north = await repository.InsertAsync(new Supplier(Guid.Empty, "North Parts", "S01", "Dock 1", "Ann", "555-1"));
        await repository.InsertAsync(new Supplier(Guid.Empty, "South Parts", "S02", "North Quay", "Ben", "555-2"));
        await repository.InsertAsync(new Supplier(Guid.Empty, "West Tools", "S03", "Dock 3", "Cy", "777-3"));

        // "North" matches North Parts by name and South Parts by its "North Quay" address.
        // Skipping one leaves South Parts.
        var page = await repository.GetListAsync(filterText: "North", skipCount: 1);

        Assert.Equal("South Parts", Assert.Single(page).SupplierName);
        Assert.Equal(2, await repository.GetCountAsync(filterText: "North"));
        // The address filter matches "Dock 1" and "Dock 3" by substring.
        Assert.Equal(2, await repository.GetCountAsync(supplierAddress: "Dock"));

        // The copy is not tracked, so changing its name must leave the stored supplier unchanged.
        var copy = await repository.FindNoTrackingAsync(north.Id);
        copy.SupplierName = "changed";
        Assert.Equal("North Parts", (await repository.GetAsync(north.Id)).SupplierName);
    }
}
