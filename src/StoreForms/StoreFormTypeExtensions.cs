/*
 * Classifies each StoreFormType as an in, out or count movement and maps that class to an
 * InventoryOperate, unless the caller already supplies one. The three predicates together cover
 * all twelve members without overlap, and ConvertToInventoryOperateType relies on that.
 */
using System;
using Jalrinix.SparePartManagement.BusinessLinking;
using Jalrinix.SparePartManagement.Inventories;
using Jalrinix.Utility.Enums;

namespace Jalrinix.SparePartManagement.StoreForms
{
    /// <summary>
    /// Sorts store form types into receiving, issuing and counting.
    /// </summary>
    public static class StoreFormTypeExtensions
    {
        public static bool IsInStore(this StoreFormType formType)
        {
            return formType is StoreFormType.InStore
                or StoreFormType.Return
                or StoreFormType.MoveStoreToIn
                or StoreFormType.转储入库
                or StoreFormType.维修入库;
        }

        public static bool IsOutStore(this StoreFormType formType)
        {
            return formType is StoreFormType.Take
                or StoreFormType.TakeDirect
                or StoreFormType.MoveStoreToOut
                or StoreFormType.转储出库
                or StoreFormType.维修出库
                or StoreFormType.Scrap;
        }

        public static bool IsCheckType(this StoreFormType formType)
        {
            return formType == StoreFormType.Check;
        }

        /// <summary>
        /// A given action wins; without one the operation follows the kind of form.
        /// </summary>
        public static InventoryOperate ConvertToInventoryOperateType(this StoreFormType formType, InventoryOperate? action)
        {
            // For example, Scrap with action INSTORE returns INSTORE. Scrap with a null action
            // falls through to IsOutStore and returns OUT_OF_STOCK.
            if (action.HasValue)
            {
                return action.Value;
            }
            if (formType.IsInStore())
            {
                return InventoryOperate.INSTORE;
            }
            if (formType.IsOutStore())
            {
                return InventoryOperate.OUT_OF_STOCK;
            }
            if (formType.IsCheckType())
            {
                return InventoryOperate.INVENTORY;
            }
            // Reached only by a value that no group lists, such as (StoreFormType)99 or a new
            // member left out of all three predicates.
            throw new ArgumentOutOfRangeException(nameof(formType), formType, null);
        }

        public static string GetDescription(this StoreFormType formType)
        {
            // The cast to Enum makes the call bind to the Enum extension rather than to this
            // method, which would otherwise call itself without end.
            return ((Enum)formType).GetDescription();
        }

        public static BusinessLinkBusinessType ToBusinessLinkType(this StoreFormType formType)
        {
            // Returns StoreForm for every form type; formType is never read.
            return BusinessLinkBusinessType.StoreForm;
        }
    }
}
