/*
 * Pairs a category with its stock totals. AlertStatus returns the first label only when
 * TotalQuantity is below MinQuantity, so equal values such as 5 and 5 give the second label.
 */
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.ProductCategories
{
    public class ProductCategoryWithStock
    {
        public ProductCategory Category { get; set; }

        public decimal TotalQuantity { get; set; }
        public decimal MinQuantity { get; set; }
        public string AlertStatus 
        {
            get
            {  
                if (TotalQuantity < MinQuantity)
                {
                    return "报警";
                }
                return "正常";
            }
        }

    }
}
