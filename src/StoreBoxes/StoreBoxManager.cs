/*
 * Builds the next code or codes for new store boxes from the current tenant's code settings and
 * the number of boxes already stored. GetNextCodeAsync returns the first code of a one-item batch
 * from GetNextCodesAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Services;
using Volo.Abp.SettingManagement;

namespace Jalrinix.SparePartManagement.StoreBoxes
{
    public class StoreBoxManager : DomainService, IStoreBoxManager
    {
        private readonly IStoreBoxRepository _storeBoxRepository;
        private readonly ISettingManager _settingManager;

        public StoreBoxManager(IStoreBoxRepository storeBoxRepository, ISettingManager settingManager)
        {
            _storeBoxRepository = storeBoxRepository;
            _settingManager = settingManager;
        }

        public async Task<string> GetNextCodeAsync(string codeSuffix = null)
        {
            return (await GetNextCodesAsync(codeSuffix).ConfigureAwait(false)).FirstOrDefault();
        }

        public async Task<List<string>> GetNextCodesAsync(string codeSuffix = null, int count = 1)
        {
            //1. 获取编码设置
            var globalCodePrefix = await _settingManager.GetOrNullForCurrentTenantAsync("SparePartManagement.StoreBoxCodePrefix").ConfigureAwait(false);
            // A missing length setting falls back to 6. A value that is not numeric makes
            // Convert.ToInt32 throw FormatException.
            var globalCodeLength = Convert.ToInt32(await _settingManager.GetOrNullForCurrentTenantAsync("SparePartManagement.StoreBoxCodeLength").ConfigureAwait(false) ?? "6");
            var globalCodeSuffix = await _settingManager.GetOrNullForCurrentTenantAsync("SparePartManagement.StoreBoxCodeSuffix").ConfigureAwait(false);
            var globalCodeSeparator = await _settingManager.GetOrNullForCurrentTenantAsync("SparePartManagement.StoreBoxCodeSeparator").ConfigureAwait(false);
            // Numbering continues from the stored count. With 10 boxes and a count of 2, the
            // numbers are 11 and 12.
            var nextNumber = await _storeBoxRepository.GetCountAsync().ConfigureAwait(false);

            var results = new List<string>();
            for (var i = 0; i < count; i++)
            {
                var result = string.Empty;
                // A null separator concatenates as an empty string, so the parts then join with
                // nothing between them.
                if (!globalCodePrefix.IsNullOrEmpty()) result += globalCodePrefix + globalCodeSeparator;
                if (!codeSuffix.IsNullOrEmpty()) result += codeSuffix + globalCodeSeparator;
                // With prefix SB, separator -, codeSuffix A, length 6, suffix X and 10 stored
                // boxes, i = 0 gives SB-A-000011-X. PadLeft does not shorten a number that is
                // already longer than the length.
                result += (nextNumber + i + 1).ToString().PadLeft(globalCodeLength, '0');
                if (!globalCodeSuffix.IsNullOrEmpty()) result = result + globalCodeSeparator + globalCodeSuffix;
                results.Add(result);
            }

            return results;
        }
    }
}
