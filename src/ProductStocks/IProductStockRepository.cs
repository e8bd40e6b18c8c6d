/*
 * Gives a single decimal stock total across all records and finds one product's ProductStock by
 * product id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.ProductStocks;

public interface IProductStockRepository : IRepository<ProductStock, Guid>
{
    Task<decimal> GetTotalStockAsync(CancellationToken cancellationToken = default);
	Task<ProductStock> FindByProductIdAsync(Guid productId, CancellationToken cancellationToken = default);
}
