/*
 * Creates four business links through the manager, one of them a repeat, then checks that the
 * repository finds a link by its pair, counts with and without filters, and sorts and pages the
 * list.
 */
using Jalrinix.SparePartManagement.BusinessLinking;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class BusinessLinkRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_filters_pages_and_counts_links()
    {
        var manager = GetRequiredService<IBusinessLinkManager>();
        var repository = GetRequiredService<IBusinessLinkRepository>();
        var first = await manager.CreateAsync("f1", BusinessLinkBusinessType.StoreForm, "w1", BusinessLinkBusinessType.WorkOrder);
        // Same pair as the line before. The counts below, 2 for f1 and 3 overall, hold only if
        // this call stores no second link.
        await manager.CreateAsync("f1", BusinessLinkBusinessType.StoreForm, "w1", BusinessLinkBusinessType.WorkOrder);
        await manager.CreateAsync("f1", BusinessLinkBusinessType.StoreForm, "w2", BusinessLinkBusinessType.WorkOrder);
        await manager.CreateAsync("r1", BusinessLinkBusinessType.RequestForm, "w2", BusinessLinkBusinessType.WorkOrder);

        Assert.Equal(first.Id, (await repository.FindAsync("f1", "w1")).Id);
        Assert.Null(await repository.FindAsync("r1", "w1"));
        Assert.Equal(2, await repository.GetCountAsync("f1", null));
        Assert.Equal(3, await repository.GetCountAsync(null, null));
        // Both w2 links, f1 and r1, match. Descending EntityId puts r1 first, and a page size of 1
        // keeps only it.
        var page = await repository.GetListAsync(null, "w2", sorting: "EntityId desc", maxResultCount: 1);
        Assert.Equal("r1", Assert.Single(page).EntityId);
    }
}
