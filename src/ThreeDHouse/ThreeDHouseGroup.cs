/*
 * Shelf group of the 3D warehouse layout, tied to its aisle by StoreId and holding its bins, with
 * its position, outer size, bin size, bottom height, bin counts along x, y and z, and a bin type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    public class ThreeDHouseGroup : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public const int NoLength = 3;
        public Guid StoreId { get; set; }
        /// <summary>
        /// The area manager syncs No as a level-2 area code and Name as that area's name.
        /// </summary>
        public string No { get; set; }
        public string StoreNo { get; set; }
        public string AreaNo { get; set; }
        public string Name { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public int PositionZ { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int BinLength { get; set; }
        public int BinWidth { get; set; }
        public int BinHeight { get; set; }
        public int BottomHeight { get; set; }
        public int BinXNum { get; set; }
        public int BinYNum { get; set; }
        public int BinZNum { get; set; }
        public int BinType { get; set; }
        /// <summary>
        /// Both constructors start Bins as an empty collection, so the area manager's loop over
        /// group.Bins finds no bins rather than null, unless a caller assigns null through the
        /// public setter.
        /// </summary>
        public ICollection<ThreeDHouseBin> Bins { get; set; }
        public virtual Guid? TenantId { get; private set; }

        protected ThreeDHouseGroup()
        {
            Bins = new Collection<ThreeDHouseBin>();
        }

        /// <summary>
        /// Bottom height and the bin counts default to 0 and binType to 2; no argument is checked,
        /// and TenantId can only be set here.
        /// </summary>
        public ThreeDHouseGroup(Guid id, Guid storeId, string no, string storeNo, string areaNo, string name, int positionX, int positionY, int positionZ, int length, int width, int height, int binLength, int binWidth, int binHeight, int bottomHeight = 0, int binXNum = 0, int binYNum = 0, int binZNum = 0, int binType = 2, Guid? tenantId = null)
            : base(id)
        {
            StoreId = storeId;
            No = no;
            StoreNo = storeNo;
            AreaNo = areaNo;
            Name = name;
            PositionX = positionX;
            PositionY = positionY;
            PositionZ = positionZ;
            Length = length;
            Width = width;
            Height = height;
            BinLength = binLength;
            BinWidth = binWidth;
            BinHeight = binHeight;
            BottomHeight = bottomHeight;
            BinXNum = binXNum;
            BinYNum = binYNum;
            BinZNum = binZNum;
            TenantId = tenantId;
            BinType = binType;
            Bins = new Collection<ThreeDHouseBin>();
        }
    }
}
