using Volo.Abp.MemoryDb;
using Volo.Abp.Modularity;

namespace Jalrinix.SparePartManagement.MemoryDb;

/// <summary>
/// The module's persistence in memory, the module a host starts. AbpMemoryDbModule gives every
/// entity a default repository (IRepository&lt;TEntity&gt;, IRepository&lt;TEntity, TKey&gt;); the module's
/// own repositories in this folder are registered by convention (ITransientDependency) under
/// their interfaces.
/// </summary>
[DependsOn(
    typeof(SparePartManagementDomainModule),
    typeof(AbpMemoryDbModule)
)]
public class SparePartManagementMemoryDbModule : AbpModule
{
}
