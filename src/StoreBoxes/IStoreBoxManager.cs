/*
 * Domain service contract for store box codes: GetNextCodesAsync returns count codes with an
 * optional suffix, count defaulting to 1, and GetNextCodeAsync returns one code.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.StoreBoxes;

public interface IStoreBoxManager : IDomainService, ITransientDependency
{
    Task<List<string>> GetNextCodesAsync(string? codeSuffix = null, int count = 1);

    Task<string> GetNextCodeAsync(string? codeSuffix = null);
}
