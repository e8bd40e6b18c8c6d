/*
 * Exposes a product id plus an optional production date and shelf id, all read-only.
 */
using System;

namespace Jalrinix.SparePartManagement.ProductSkus;

public interface IProductSkuIdentity
{
    Guid ProductId { get; }
    DateTime? ProductionDate { get; }
    Guid? ShelfId { get; }
}
