/*
 * Exercises the inventory manager's ledger. A plain line is stored with its values. A balance
 * entry sums one product's SKUs. Cancelling a batch invalidates only its in-store and out-of-stock
 * lines, for one product or for all.
 */
using Jalrinix.SparePartManagement.Inventories;
using Jalrinix.SparePartManagement.ProductSkus;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class InventoryManagerTests : SparePartManagementTestBase
{
    private IInventoryManager Manager => GetRequiredService<IInventoryManager>();

    /// <summary>
    /// Quantity 1 and a fresh operator on every call, since the cancel test only cares about batch,
    /// product and operation type.
    /// </summary>
    private Task<Inventory> LineAsync(string batch, Guid productId, InventoryOperate operate) =>
        Manager.CreateAsync(batch, productId, operate, 1, Guid.NewGuid(), "alice", DateTime.Now);

    [Fact]
    public async Task A_ledger_line_is_stored_with_its_values()
    {
        var product = Guid.NewGuid();
        var operatorId = Guid.NewGuid();
        var time = new DateTime(2024, 5, 1);

        var line = await Manager.CreateAsync("B1", product, InventoryOperate.OUT_OF_STOCK, 4, operatorId, "alice", time);

        var stored = await GetRequiredService<IInventoryRepository>().GetAsync(line.Id);
        // A plain line is stored as given and is never flagged as a balance entry.
        Assert.Equal(("B1", product, InventoryOperate.OUT_OF_STOCK, 4m, operatorId, "alice", time, false),
            (stored.Batch, stored.ProductId, stored.OperateType, stored.Num, stored.OperatorId, stored.OperatorName, stored.OperationTime, stored.IsAccounOf));
    }

    [Fact]
    public async Task A_balance_entry_records_the_product_total_across_its_skus()
    {
        var product = Guid.NewGuid();
        var skus = GetRequiredService<IProductSkuRepository>();
        await skus.InsertAsync(new ProductSku(Guid.NewGuid(), product, Guid.NewGuid(), 4));
        await skus.InsertAsync(new ProductSku(Guid.NewGuid(), product, Guid.NewGuid(), 6));
        // This SKU belongs to another product, so the balance for `product` is 4 + 6 = 10, not 19.
        await skus.InsertAsync(new ProductSku(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), 9));

        var balance = await Manager.CreateBalanceAsync("B1", product, Guid.NewGuid(), "alice", DateTime.Now);
        // A product with no SKUs still gets a balance entry, with quantity 0.
        var empty = await Manager.CreateBalanceAsync("B1", Guid.NewGuid(), Guid.NewGuid(), "alice", DateTime.Now);

        Assert.Equal((10m, InventoryOperate.INVENTORY, true), (balance.Num, balance.OperateType, balance.IsAccounOf));
        Assert.Equal(0, empty.Num);
    }

    [Fact]
    public async Task Cancel_invalidates_the_in_and_out_lines_of_a_batch_for_one_product_or_all()
    {
        var (productA, productB) = (Guid.NewGuid(), Guid.NewGuid());
        var inA = await LineAsync("B1", productA, InventoryOperate.INSTORE);
        var outB = await LineAsync("B1", productB, InventoryOperate.OUT_OF_STOCK);
        var countA = await LineAsync("B1", productA, InventoryOperate.INVENTORY);
        var otherBatch = await LineAsync("B2", productA, InventoryOperate.INSTORE);
        var repository = GetRequiredService<IInventoryRepository>();
        async Task<bool[]> InvalidAsync()
        {
            var lines = await repository.GetListAsync(x => true);
            return new[] { inA, outB, countA, otherBatch }.Select(l => lines.Single(x => x.Id == l.Id).IsInvalid).ToArray();
        }

        var user = Guid.NewGuid();
        // Only inA changes. outB is another product, countA is an INVENTORY line and is never
        // cancelled, and otherBatch is batch B2. The cancelling user is recorded on the line.
        await Manager.CancelAsync(user, "B1", productA);
        Assert.Equal(new[] { true, false, false, false }, await InvalidAsync());
        Assert.Equal(user, (await repository.GetAsync(inA.Id)).CancelUserId);

        // With no product, every in-store or out-of-stock line of B1 is cancelled, which adds
        // outB. countA and otherBatch still stay valid.
        await Manager.CancelAsync(user, "B1", null);
        Assert.Equal(new[] { true, true, false, false }, await InvalidAsync());
    }
}
