/*
 * Checks the lock repository's lookup by product and form and its sum over one product's locks,
 * before and after an unlock.
 */
using Jalrinix.SparePartManagement.ProductStockLocking;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductStockLockRepositoryTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Finds_and_sums_locks_of_a_product()
    {
        var repository = GetRequiredService<IProductStockLockRepository>();
        var manager = GetRequiredService<IProductStockLockManager>();
        Guid product = Guid.NewGuid(), form1 = Guid.NewGuid(), form2 = Guid.NewGuid();
        await manager.LockAsync(product, form1, 3);
        await manager.LockAsync(product, form2, 4);
        // Same form but another product, so this lock must not count toward the product's sum.
        await manager.LockAsync(Guid.NewGuid(), form1, 9);

        Assert.Equal(4, (await repository.FindAsync(product, form2)).Quantity);
        // Adds the product's two locks, 3+4. The other product's 9 is left out.
        Assert.Equal(7, await repository.SumAsync(product));

        await manager.UnlockAsync(product, form1);
        // The unlock removes the row, so the lookup returns null and the sum falls to 4.
        Assert.Null(await repository.FindAsync(product, form1));
        Assert.Equal(4, await repository.SumAsync(product));
    }
}
