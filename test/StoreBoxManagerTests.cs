/*
 * Checks store box code generation. With default settings the number follows the count of existing
 * boxes. Configured settings change the prefix, digit count, separator and trailing part.
 */
using Jalrinix.SparePartManagement.StoreBoxes;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreBoxManagerTests : SparePartManagementTestBase
{
    [Fact]
    public async Task Next_codes_follow_the_box_count_with_the_default_settings_and_the_callers_suffix()
    {
        var boxes = GetRequiredService<IStoreBoxRepository>();
        await boxes.InsertAsync(new StoreBox(Guid.Empty, "SB-000001"));
        await boxes.InsertAsync(new StoreBox(Guid.Empty, "SB-000002"));
        var manager = GetRequiredService<IStoreBoxManager>();

        // Two boxes exist, so the next number is 3, padded to six digits after SB and a dash.
        Assert.Equal("SB-000003", await manager.GetNextCodeAsync());
        // The argument goes between the prefix and the number, and within one call the numbers run
        // on from 3.
        Assert.Equal(new[] { "SB-A-000003", "SB-A-000004" }, await manager.GetNextCodesAsync("A", 2));
    }
}

public class ConfiguredStoreBoxCodeTests : SparePartManagementTestBase
{
    /// <summary>
    /// These values override the default code settings for this class only.
    /// </summary>
    protected override Dictionary<string, string?> Configuration => new()
    {
        ["Settings:SparePartManagement.StoreBoxCodePrefix"] = "BX",
        ["Settings:SparePartManagement.StoreBoxCodeLength"] = "3",
        ["Settings:SparePartManagement.StoreBoxCodeSuffix"] = "Z",
        ["Settings:SparePartManagement.StoreBoxCodeSeparator"] = "_"
    };

    [Fact]
    public async Task Prefix_length_separator_and_suffix_come_from_the_settings()
    {
        var manager = GetRequiredService<IStoreBoxManager>();

        // No boxes exist, so the number is 1. It is padded to three digits, joined with the
        // configured separator and followed by Z.
        Assert.Equal("BX_001_Z", await manager.GetNextCodeAsync());
        Assert.Equal("BX_A_001_Z", await manager.GetNextCodeAsync("A"));
    }
}
