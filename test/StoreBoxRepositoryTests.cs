/*
 * Checks that the store box repository finds a box by its exact code and returns null for a code
 * that no box has.
 */
using Jalrinix.SparePartManagement.StoreBoxes;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreBoxRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_a_box_by_code()
    {
        var repository = GetRequiredService<IStoreBoxRepository>();
        await repository.InsertAsync(new StoreBox(Guid.Empty, "SB-000001"));
        var box = await repository.InsertAsync(new StoreBox(Guid.Empty, "SB-000002", "spare seals"));

        // The box found is the second one, the one that also has a description.
        Assert.Equal(box.Id, (await repository.FindByCodeAsync("SB-000002")).Id);
        Assert.Null(await repository.FindByCodeAsync("SB-000003"));
    }
}
