/*
 * Checks that snapshots stored through IStoreFormProductSnapshootRespository can be queried by
 * form id: of two snapshots on different forms, only the matching one comes back, with AfterNum 5.
 */
using Jalrinix.SparePartManagement.StoreForms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreFormProductSnapshootRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Stores_snapshots_under_the_misspelt_interface()
    {
        var repository = GetRequiredService<IStoreFormProductSnapshootRespository>();
        var formId = Guid.NewGuid();
        await repository.InsertAsync(new StoreFormProductSnapshoot(Guid.NewGuid(), formId, 2, 5, 3));
        await repository.InsertAsync(new StoreFormProductSnapshoot(Guid.NewGuid(), Guid.NewGuid(), 1, 1, 0));

        Assert.Equal(5, Assert.Single(await repository.GetListAsync(e => e.FormId == formId)).AfterNum);
    }
}
