/*
 * Checks that the lock manager keys each lock by product and form, refuses a second lock for the
 * same pair, and that unlocking removes only the matching lock.
 */
using Jalrinix.SparePartManagement.ProductStockLocking;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductStockLockManagerTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Unlocking_frees_only_the_lock_of_that_product_and_form_and_a_missing_lock_is_no_error()
    {
        var manager = GetRequiredService<IProductStockLockManager>();
        var repository = GetRequiredService<IProductStockLockRepository>();
        Guid pump = Guid.NewGuid(), seal = Guid.NewGuid(), form = Guid.NewGuid();
        await manager.LockAsync(pump, form, 3);
        await manager.LockAsync(seal, form, 9);

        // The second unlock finds nothing and must not throw. Unlocking pump under a form it was
        // never locked for leaves its lock in place.
        await manager.UnlockAsync(seal, form);
        await manager.UnlockAsync(seal, form);
        await manager.UnlockAsync(pump, Guid.NewGuid());

        // pump keeps its 3. seal's 9 is gone.
        Assert.Equal((3m, 0m), (await repository.SumAsync(pump), await repository.SumAsync(seal)));
    }

    [Fact]
    public async Task A_second_lock_for_the_same_product_and_form_is_refused_and_unlocking_leaves_nothing_locked()
    {
        var manager = GetRequiredService<IProductStockLockManager>();
        Guid pump = Guid.NewGuid(), form = Guid.NewGuid();
        Assert.NotNull(await manager.LockAsync(pump, form, 3));

        // xUnit matches the exact type, so this must be AbpException itself. The first lock of 3
        // stays in place.
        await Assert.ThrowsAsync<Volo.Abp.AbpException>(() => manager.LockAsync(pump, form, 5));
        await manager.UnlockAsync(pump, form);

        Assert.Equal(0m, await GetRequiredService<IProductStockLockRepository>().SumAsync(pump));
    }
}
