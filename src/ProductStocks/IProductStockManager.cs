/*
 * Keeps one ProductStock per product. It creates, reads, checks, locks, releases, adds to,
 * subtracts from and recalculates that stock, returning the ProductStock each time. A
 * category-wide total is returned as a plain decimal.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.ProductStocks;

public interface IProductStockManager : IDomainService
{
    Task<ProductStock> CheckAsync(Guid productId, decimal totalQuantity);
    
    
    /// <summary>
    /// lockedQuantity defaults to 0 when omitted; total and available quantities must be given.
    /// </summary>
    Task<ProductStock> CreateAsync(Guid productId, decimal totalQuantity,decimal availableQuantity, decimal lockedQuantity = 0);

    Task<ProductStock> GetByProductIdAsync(Guid productId);
    
    Task<ProductStock> LockAsync(Guid productId, decimal quantity);
    
    Task<ProductStock> ReleaseAsync(Guid productId, decimal quantity);
    
    Task<ProductStock> AddAsync(Guid productId, decimal quantity);
    
    Task<ProductStock> SubtractAsync(Guid productId, decimal quantity);
    
    Task<decimal> GetStockByCategotyAsync(Guid categoryId);

    Task<ProductStock> RecalculateAsync(Guid productId);
}
