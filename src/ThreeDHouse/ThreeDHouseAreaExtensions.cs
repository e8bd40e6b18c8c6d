/*
 * Pushes a changed area number down through the area's stores, their groups and their bins. It
 * rewrites each child's own number and the parent numbers that child copies. Each level is renamed
 * before its children, so groups and bins pick up store and group numbers that have already been
 * updated.
 */
using JetBrains.Annotations;
using System;
using Volo.Abp;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    public static class ThreeDHouseAreaExtensions
    {
        /// <summary>
        /// Call this after area.No already holds the new number, because newAreaNo reads the
        /// current value. For example, with oldNo "A01" and No "B02", store "A01-1" becomes
        /// "B02-1".
        /// </summary>
        public static ThreeDHouseArea ReplaceNo(this ThreeDHouseArea area, string oldNo)
        {
            var newAreaNo = area.No;

            foreach (var store in area.Stores)
            {
                store.No = ReplaceNo(oldNo, newAreaNo, store.No);
                store.AreaNo = newAreaNo;

                foreach (var group in store.Groups)
                {
                    group.No = ReplaceNo(oldNo, newAreaNo, group.No);
                    group.AreaNo = newAreaNo;
                    // store.No was already rewritten above, so the group receives the new store
                    // number.
                    group.StoreNo = store.No;

                    foreach (var bin in group.Bins)
                    {
                        bin.No = ReplaceNo(oldNo, newAreaNo, bin.No);
                        bin.AreaNo = newAreaNo;
                        bin.StoreNo = store.No;
                        // GroupNo takes the group number rewritten just above, which already
                        // carries the new area prefix.
                        bin.GroupNo = group.No;
                    }
                }
            }

            return area;
        }

        private static string ReplaceNo(string oldNo, string areaNo, string replacedNo)
        {
            // A number that starts with the old area number has only that leading occurrence
            // swapped. Any other number gets the new area number prepended: with area "B02", "X-1"
            // becomes "B02X-1".
            if (replacedNo.StartsWith(oldNo))
            {
                replacedNo = replacedNo.ReplaceFirst(oldNo, areaNo, StringComparison.Ordinal);
            }
            else
            {
                replacedNo = areaNo + replacedNo;
            }

            return replacedNo;
        }
    }
}
