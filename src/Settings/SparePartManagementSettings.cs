/*
 * Setting-name constants for the module, each a dotted string under the SparePartManagement group.
 * The top-level names cover direct store switches and store box code format. The nested CheckForms
 * class builds its names from GroupName by interpolation, so renaming GroupName renames those
 * keys. The top-level names spell the prefix out literally, so they would not follow such a
 * change.
 */
namespace Jalrinix.SparePartManagement.Settings;

public static class SparePartManagementSettings
{
    public const string GroupName = "SparePartManagement";

    /// <summary>
    /// 直接入库是否启用
    /// </summary>
    public const string InStoreDirectIsEnabled = "SparePartManagement.InStoreDirectIsEnabled";
    
    /// <summary>
    /// 直接出库是否启用
    /// </summary>
    public const string OutStoreDirectIsEnabled = "SparePartManagement.OutStoreDirectIsEnabled";
    
    /// <summary>
    /// The four StoreBoxCode names are keys for the prefix, length, suffix and separator of store
    /// box codes. They hold setting names only, not the values.
    /// </summary>
    public const string StoreBoxCodePrefix = "SparePartManagement.StoreBoxCodePrefix";

    public const string StoreBoxCodeLength = "SparePartManagement.StoreBoxCodeLength";

    public const string StoreBoxCodeSuffix = "SparePartManagement.StoreBoxCodeSuffix";

    public const string StoreBoxCodeSeparator = "SparePartManagement.StoreBoxCodeSeparator";


    /// <summary>
    /// DefaultAutoSplitCheckFormsBaseCount differs from its neighbours: it is a value rather than a
    /// key. It is held as the string "100", not as a number.
    /// </summary>
    public static class CheckForms
    {
        /// <summary>
        /// 检查相关设置
        /// </summary>
        public const string Default = $"{GroupName}.CheckForms";

        /// <summary>
        /// 是否启用任务生成检查单
        /// </summary>
        public const string AutoGenerateForms = $"{GroupName}.CheckForms.AutoGenerateForms";

        /// <summary>
        /// 是否自动拆分检查单
        /// </summary>
        public const string AutoSplitCheckForms = $"{GroupName}.CheckForms.AutoSplitCheckForms";


        /// <summary>
        /// 是否自动拆分检查单基数
        /// </summary>
        public const string AutoSplitCheckFormsBaseCount = $"{GroupName}.CheckForms.AutoSplitCheckFormsBaseCount";

        /// <summary>
        /// 是否自动拆分检查单基数
        /// </summary>
        public const string DefaultAutoSplitCheckFormsBaseCount = "100";
    }
}
