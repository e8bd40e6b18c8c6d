/*
 * Holds the table name prefix, an optional schema and the connection string name for this module's
 * database.
 */
namespace Jalrinix.SparePartManagement;

public static class SparePartManagementDbProperties
{
    public static string DbTablePrefix { get; set; } = "Spm";

    public static string? DbSchema { get; set; } = null;

    public const string ConnectionStringName = "SparePartManagement";
}
