using Volo.Abp.Modularity;

namespace Jalrinix.SparePartManagement;

/// <summary>
/// The module's shared layer; it registers nothing of its own.
/// </summary>
public class SparePartManagementDomainSharedModule : AbpModule
{
}
