/*
 * Classifies a store form item by comparing its quantity Num with NumBefore: higher is a check-in,
 * lower a check-out, equal only a check.
 */
namespace Jalrinix.SparePartManagement.StoreForms;

public static class StoreFormItemExtensions
{
    public static bool IsCheckIn(this StoreFormItem item)
    {
        // When NumBefore is null, this and both methods below return false, so the item counts as
        // none of the three.
        return item.NumBefore.HasValue && item.Num > item.NumBefore;
    }

    public static bool IsCheckOut(this StoreFormItem item)
    {
        return item.NumBefore.HasValue && item.Num < item.NumBefore;
    }

    public static bool IsOnlyChecking(this StoreFormItem item)
    {
        return item.NumBefore.HasValue && item.Num == item.NumBefore;
    }
}
