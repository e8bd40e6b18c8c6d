/*
 * Registers the module's settings with their default string values: switches for direct in-store
 * and out-of-store, the parts of store box codes, and options for generating and splitting check
 * forms. None of them is encrypted or visible to clients. StoreBoxManager reads the box code
 * settings for the current tenant and converts the length to an integer.
 */
using Volo.Abp.Settings;

namespace Jalrinix.SparePartManagement.Settings
{
    public class SparePartManagementSettingDefinitionProvider : SettingDefinitionProvider
    {
        public override void Define(ISettingDefinitionContext context)
        {
            // The default code parts give codes such as SB-000001: prefix SB, separator -, six
            // digits, and no suffix since the suffix is empty.
            context.Add(
                 //直接入库
                 new SettingDefinition("SparePartManagement.InStoreDirectIsEnabled", "true", isEncrypted: false, isVisibleToClients: false),
                 //直接出库
                 new SettingDefinition("SparePartManagement.OutStoreDirectIsEnabled", "true", isEncrypted: false, isVisibleToClients: false),

                 //整件柜编号
                 new SettingDefinition("SparePartManagement.StoreBoxCodePrefix", "SB", isEncrypted: false, isVisibleToClients: false),
                 new SettingDefinition("SparePartManagement.StoreBoxCodeLength", "6", isEncrypted: false, isVisibleToClients: false),
                 new SettingDefinition("SparePartManagement.StoreBoxCodeSuffix", "", isEncrypted: false, isVisibleToClients: false),
                 new SettingDefinition("SparePartManagement.StoreBoxCodeSeparator", "-", isEncrypted: false, isVisibleToClients: false),

                //盘点单
                new SettingDefinition("SparePartManagement.CheckForms.AutoGenerateForms", "False", isEncrypted: false, isVisibleToClients: false),
                new SettingDefinition("SparePartManagement.CheckForms.AutoSplitCheckForms", "False", isEncrypted: false, isVisibleToClients: false),
                new SettingDefinition("SparePartManagement.CheckForms.AutoSplitCheckFormsBaseCount", SparePartManagementSettings.CheckForms.DefaultAutoSplitCheckFormsBaseCount, isEncrypted: false, isVisibleToClients: false)
            );

        }
    }
}
