/*
 * Cache value that wraps a nullable must-return flag, stored in the IsSupportScanning property.
 * Null means neither the product nor its category sets the flag. TRUR, FALSE and NULL each build a
 * new instance on every access.
 */
namespace Jalrinix.SparePartManagement.Products
{
    public class ProductIsMustReturnedCachedItem
    {
        public static ProductIsMustReturnedCachedItem TRUR => new ProductIsMustReturnedCachedItem(true);
        public static ProductIsMustReturnedCachedItem FALSE => new ProductIsMustReturnedCachedItem(false);

        public bool? IsSupportScanning { get; set; }

        public ProductIsMustReturnedCachedItem(bool? isSupportScanning = null)
        {
            IsSupportScanning = isSupportScanning;
        }

        public ProductIsMustReturnedCachedItem()
        {

        }
        public static ProductIsMustReturnedCachedItem NULL => new ProductIsMustReturnedCachedItem();
    }
}
