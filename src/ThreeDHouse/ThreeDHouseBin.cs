/*
 * One bin in a shelf group of the 3D warehouse layout, tied to its group by GroupId and carrying
 * copies of its group, store and area numbers, its row, column and layer position, barcode, state
 * and IsLoad value.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    public class ThreeDHouseBin : Entity<Guid>, IMultiTenant
    {
        public const int NoLength = 3;
        public Guid GroupId { get; set; }
        /// <summary>
        /// The area manager uses No as the bin's level-3 area code and Code as a product category
        /// code when syncing store-room areas.
        /// </summary>
        public string No { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string GroupNo { get; set; }
        public string StoreNo { get; set; }
        public string AreaNo { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }
        public int Layer { get; set; }
        public string Barcode { get; set; }
        public ThreeDHouseBinState State { get; set; }
        public int IsLoad { get; set; }
        public virtual Guid? TenantId { get; private set; }

        protected ThreeDHouseBin()
        {
        }

        /// <summary>
        /// Assigns each argument unchanged; code comes before no in the parameter list, the reverse
        /// of the property order.
        /// </summary>
        public ThreeDHouseBin(Guid id, Guid groupId, string code, string no, string name, string groupNo, string storeNo, string areaNo, int row, int col, int layer, string barcode, ThreeDHouseBinState state, int isLoad, Guid? tenantId = null)
            : base(id)
        {
            GroupId = groupId;
            No = no;
            Code = code;
            Name = name;
            GroupNo = groupNo;
            StoreNo = storeNo;
            AreaNo = areaNo;
            Row = row;
            Col = col;
            Layer = layer;
            Barcode = barcode;
            State = state;
            IsLoad = isLoad;
            TenantId = tenantId;
        }
    }
}
