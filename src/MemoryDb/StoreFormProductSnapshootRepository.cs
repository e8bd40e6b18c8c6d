/*
 * Provides plain in-memory storage of StoreFormProductSnapshoot entities, resolvable through
 * IStoreFormProductSnapshootRespository and, by IncludeSelf, as this class itself.
 */
using System;
using Jalrinix.SparePartManagement.StoreForms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    [ExposeServices(typeof(IStoreFormProductSnapshootRespository), IncludeSelf = true)]
    public class StoreFormProductSnapshootRepository : MemoryDbRepository<StoreFormProductSnapshoot, Guid>, IStoreFormProductSnapshootRespository, ITransientDependency
    {
    }
}
