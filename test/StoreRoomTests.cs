/*
 * Tests store room behaviour: default-room seeding for each tenant, room and spare-part code
 * generation after deletions, and the rule that a room referenced by a store form cannot be
 * deleted.
 */
using Jalrinix.SparePartManagement.CodeGenerators;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreRoomTests : SparePartManagementTestBase
{
    [Fact]
    public async Task The_default_room_is_seeded_once_per_tenant()
    {
        var seeder = GetRequiredService<IStoreRoomDataSeeder>();
        var tenant = Guid.NewGuid();

        // Seeding twice for the host and twice for a tenant must still leave one room per owner.
        await seeder.SeedAsync();
        await seeder.SeedAsync();
        await seeder.SeedAsync(tenant);
        await seeder.SeedAsync(tenant);

        // The multi-tenant filter is disabled so that both the host room and the tenant room are
        // visible in one query.
        using (GetRequiredService<IDataFilter>().Disable<IMultiTenant>())
        {
            var rooms = (await GetRequiredService<IStoreRoomRepository>().GetQueryableAsync()).ToList();
            // Ordering by HasValue puts the host room (null TenantId) first.
            Assert.Equal(new Guid?[] { null, tenant }, rooms.Select(x => x.TenantId).OrderBy(x => x.HasValue));
            Assert.All(rooms, x => Assert.Equal((StoreRoom.DefaultStoreRoomName, "MoRenKuFang", true), (x.Name, x.Code, x.IsEnabled)));
        }
    }

    [Fact]
    public async Task Room_and_spare_part_codes_follow_the_highest_stored_code_after_a_delete()
    {
        var roomCodes = GetRequiredService<IStoreRoomCodeGenerator>();
        var codes = GetRequiredService<ICodeGenerator>();
        // With nothing stored, both room code generators give S01 and the spare-part code starts
        // at P00001.
        Assert.Equal(("S01", "S01", "P00001"), (await roomCodes.GenerateAsync(), await codes.GenerateStoreRoomCodeAsync(), await codes.GenerateSparePartCodeAsync()));

        var (first, _) = await CreateRoomAsync("S01");
        await CreateRoomAsync("S02");
        var products = GetRequiredService<IProductRepository>();
        var part = await products.InsertAsync(new Product(Guid.NewGuid(), "bearing", "P00001"));
        await products.InsertAsync(new Product(Guid.NewGuid(), "seal", "P00002"));
        // After deleting S01 and P00001, one of each remains. A count-based code would give S02
        // again, but the expected S03 and P00003 follow the highest remaining codes.
        await GetRequiredService<IStoreRoomRepository>().DeleteAsync(first.Id);
        await products.DeleteAsync(part.Id);

        Assert.Equal(("S03", "S03", "P00003"), (await roomCodes.GenerateAsync(), await codes.GenerateStoreRoomCodeAsync(), await codes.GenerateSparePartCodeAsync()));
    }

    [Fact]
    public async Task A_room_named_by_a_store_form_cannot_be_deleted()
    {
        var (used, shelf) = await CreateRoomAsync("S01");
        var (unused, _) = await CreateRoomAsync("S02");
        var product = await CreateProductAsync();
        // One InStore form of a single unit on the used room's shelf is enough to tie that room to
        // a form.
        await RunStoreFormAsync(StoreFormType.InStore, product.Id, used.Id, 1, shelf.Id);
        var manager = GetRequiredService<IStoreRoomManager>();

        // The room named by a form fails with this business code. The other room passes the check.
        Assert.Equal("SparePartManagement:00014", (await Assert.ThrowsAsync<BusinessException>(() => manager.CheckDeletionAsync(used.Id))).Code);
        await manager.CheckDeletionAsync(unused.Id);
    }
}
