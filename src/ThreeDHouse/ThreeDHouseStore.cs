/*
 * Aisle of the 3D warehouse layout, linked to its area by AreaId and owning its shelf groups, with
 * whole-number size, position and y-axis rotation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    /// <summary>
    /// 九宫格巷道
    /// </summary>
    public class ThreeDHouseStore : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public const int NoLength = 3;
        public Guid AreaId { get; set; }
        /// <summary>
        /// The area manager syncs No as a level-1 area code and Name as that area's name, with the
        /// groups' areas as its children.
        /// </summary>
        public string No { get; set; }
        public string AreaNo { get; set; }
        public string Name { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public int PositionZ { get; set; }
        public int RotationY { get; set; }
        /// <summary>
        /// The setter is private and both constructors create an empty collection, so code outside
        /// the class adds or removes groups in place rather than replacing the collection.
        /// </summary>
        public ICollection<ThreeDHouseGroup> Groups { get; private set; }
        public virtual Guid? TenantId { get; private set; }

        #region Constructors

        protected ThreeDHouseStore()
        {
            Groups = new Collection<ThreeDHouseGroup>();
        }

        /// <summary>
        /// Stores each argument unchanged, without checks; tenantId defaults to null.
        /// </summary>
        public ThreeDHouseStore(Guid id, System.Guid areaId, string no, string areaNo, string name, int length, int width, int height, int positionX, int positionY, int positionZ, int rotationY, Guid? tenantId = null)
            : base(id)
        {
            AreaId = areaId;
            No = no;
            AreaNo = areaNo;
            Name = name;
            Length = length;
            Width = width;
            Height = height;
            PositionX = positionX;
            PositionY = positionY;
            PositionZ = positionZ;
            RotationY = rotationY;
            TenantId = tenantId;
            Groups = new Collection<ThreeDHouseGroup>();
        }
        #endregion
    }
}
