/*
 * Checks the store check form repository's lookups, filters, counts and product paging on three
 * forms. Two belong to one job in one room. The third is in another room and belongs to the first
 * form's user.
 */
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreCheckForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreCheckFormRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_filters_and_pages_forms_and_their_products()
    {
        var repository = GetRequiredService<IStoreCheckFormRepository>();
        var room = await GetRequiredService<IRepository<StoreRoom, Guid>>().InsertAsync(new StoreRoom(Guid.NewGuid(), "main", "S01", true, null));
        var product = await GetRequiredService<IProductRepository>().InsertAsync(new Product(Guid.NewGuid(), "valve"));
        var (jobId, userId) = (Guid.NewGuid(), Guid.NewGuid());
        var east = new StoreCheckForm(Guid.NewGuid(), room.Id, userId, "alice", jobId: jobId, title: "east shelf") { Batch = "PD001" };
        east.AddProduct(product.Id, 2);
        east.AddProduct(Guid.NewGuid(), 1);
        var bob = new StoreCheckForm(Guid.NewGuid(), room.Id, Guid.NewGuid(), "bob", jobId: jobId);
        var other = new StoreCheckForm(Guid.NewGuid(), Guid.NewGuid(), userId, "alice");
        foreach (var form in new[] { east, bob, other })
        {
            await repository.InsertAsync(form);
        }

        // Two of the forms share the job.
        Assert.Equal(2, (await repository.GetListByJobIdAsync(jobId)).Count);
        // Looking up by batch also loads the form's Room.
        Assert.Equal("main", (await repository.FindByBatch("PD001"))!.Room.Name);
        // The text and user filters together leave only the east form.
        Assert.Equal(east.Id, Assert.Single(await repository.GetListAsync(filterText: "east", userId: userId)).Id);
        Assert.Equal(2, await repository.GetCountAsync(roomId: room.Id));
        // Of the two ids, only one belongs to the named user.
        Assert.Equal(1, await repository.GetCountAsync(userName: "bob", ids: new List<Guid> { bob.Id, other.Id }));
        Assert.Equal(2, await repository.GetProductCountAsync(east.Id));
        // The valve was added with 2 as its second argument and the other product with 1. Sorting
        // on Sort descending with a page of one returns the valve, with its Product loaded.
        Assert.Equal("valve", Assert.Single(await repository.GetProductsAsync(east.Id, "Sort desc", maxResultCount: 1)).Product.Name);
    }
}
