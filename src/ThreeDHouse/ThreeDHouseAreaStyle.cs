/*
 * Placement record for one object in an area's 3D scene: its area id and number, object name and
 * type, decimal size, integer x, y and z position, color, image URL and IfRepeat, kept as a
 * tenant-aware entity without audit fields.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    /// <summary>
    /// 九宫格场景
    /// </summary>
    public class ThreeDHouseAreaStyle : Entity<Guid>, IMultiTenant
    {
        /// <summary>
        /// Leaves every value at its default; the public constructor is the only place that sets
        /// TenantId, whose setter is private.
        /// </summary>
        protected ThreeDHouseAreaStyle()
        {
        }

        public virtual Guid? TenantId { get; private set; }
        public Guid AreaId { get; set; }
        public string AreaNo { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public int PositionZ { get; set; }
        public string Color { get; set; }
        public string ImageUrl { get; set; }
        public int IfRepeat { get; set; }

        /// <summary>
        /// Copies each argument as given, with no checks; tenantId defaults to null.
        /// </summary>
        public ThreeDHouseAreaStyle(Guid id, Guid areaId, string areaNo, string objectName, string objectType, decimal length, decimal width, decimal height, int positionX, int positionY, int positionZ, string color, string imageUrl, int ifRepeat, Guid? tenantId = null)
            : base(id)
        {
            TenantId = tenantId;
            AreaId = areaId;
            AreaNo = areaNo;
            ObjectName = objectName;
            ObjectType = objectType;
            Length = length;
            Width = width;
            Height = height;
            PositionX = positionX;
            PositionY = positionY;
            PositionZ = positionZ;
            Color = color;
            ImageUrl = imageUrl;
            IfRepeat = ifRepeat;
        }
    }
}
