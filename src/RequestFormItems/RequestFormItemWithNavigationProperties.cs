/*
 * Pairs a request form item with its product so both can be read together in one result.
 */
using Jalrinix.SparePartManagement.Products;

namespace Jalrinix.SparePartManagement.RequestFormItems
{
    public class RequestFormItemWithNavigationProperties
    { 
        public RequestFormItem RequestFormItem { get; set; }

        public Product Product { get; set; }
        
    }
}
