using System;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreForms
{
    /// <summary>
    /// Repository for the per-product stock snapshots taken around a store form.
    /// </summary>
    public interface IStoreFormProductSnapshootRespository : IRepository<StoreFormProductSnapshoot, Guid>
    {
    }
}
