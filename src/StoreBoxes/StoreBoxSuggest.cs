/*
 * Links a store box to one suggested product; the pair of ids forms the composite key returned by
 * GetKeys.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreBoxes
{
    public class StoreBoxSuggest : Entity
    {
        public Guid StoreBoxId { get; set; }

        public Guid ProductId { get; set; }

        public override object[] GetKeys()
        {
            return new object[] { StoreBoxId, ProductId };
        }
    }
}
