/*
 * Event payload carrying only a parent Id, with no child or previous value.
 */
using System;

namespace Jalrinix.SparePartManagement.Products
{
    public class ProductParentIdChangedEvent
    {
        public Guid ParentId { get; set; }
    }
}
