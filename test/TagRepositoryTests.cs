/*
 * Tests that tag lists filter by name text, sort by usage count and page, and that counts honour a
 * usage range.
 */
using Jalrinix.SparePartManagement.Tags;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class TagRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Filters_pages_and_counts_tags()
    {
        var repository = GetRequiredService<ITagRepository>();
        await repository.InsertAsync(new Tag(Guid.Empty, 1, "pump"));
        await repository.InsertAsync(new Tag(Guid.Empty, 5, "pump seal"));
        await repository.InsertAsync(new Tag(Guid.Empty, 9, "valve"));

        // "pump" matches pump (1) and pump seal (5). Descending usage with one result leaves pump
        // seal.
        var page = await repository.GetListAsync(filterText: "pump", sorting: "UsageCount desc", maxResultCount: 1);

        Assert.Equal("pump seal", Assert.Single(page).Name);
        Assert.Equal(2, await repository.GetCountAsync(filterText: "pump"));
        // The range includes both ends, so usages 5 and 9 are counted.
        Assert.Equal(2, await repository.GetCountAsync(usageCountMin: 5, usageCountMax: 9));
    }
}
