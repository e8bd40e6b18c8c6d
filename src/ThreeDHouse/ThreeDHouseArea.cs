/*
 * Defines a tenant-scoped, fully audited warehouse area aggregate. It holds the area's number,
 * name, footprint size and X/Z position, plus the title text, font size, color and position used
 * for display. Each area owns a collection of area styles and a collection of stores, and both
 * constructors start them empty. The store room link can only be changed through SetStoreRoomId,
 * which returns the area so calls can be chained.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    /// <summary>
    /// 仓库区
    /// </summary>
    public class ThreeDHouseArea : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        #region Constants
        public const int NoLength = 3;
        #endregion

        public Guid? TenantId { get; set; }

        public string No { get; set; }

        public string Name { get; set; }

        public int Length { get; set; }

        public int Width { get; set; }

        public int PositionX { get; set; }

        /// <summary>
        /// Only X and Z are stored, so the area is placed on a horizontal plane with no Y
        /// coordinate.
        /// </summary>
        public int PositionZ { get; set; }

        public string TitleText { get; set; }

        public int TitleFontSize { get; set; }

        public string TitleTextColor { get; set; }

        public int TitlePositionX { get; set; }

        public int TitlePositionZ { get; set; }

        /// <summary>
        /// The private setter means the room link changes only through SetStoreRoomId; it stays
        /// null until that is called.
        /// </summary>
        public virtual Guid? StoreRoomId { get; private set; }

        public virtual ThreeDHouseArea SetStoreRoomId(Guid roomId)
        {
            StoreRoomId = roomId;
            return this;
        }


        public ICollection<ThreeDHouseAreaStyle> AreaStyles { get; set; }

        public ICollection<ThreeDHouseStore> Stores { get; set; }


        /// <summary>
        /// This protected parameterless constructor still creates empty collections, so AreaStyles
        /// and Stores are not null on an instance built this way.
        /// </summary>
        protected ThreeDHouseArea()
        {
            AreaStyles = new Collection<ThreeDHouseAreaStyle>();
            Stores = new Collection<ThreeDHouseStore>();
        }

        /// <summary>
        /// Copies every scalar argument into its property. StoreRoomId is left null and must be set
        /// afterwards with SetStoreRoomId.
        /// </summary>
        public ThreeDHouseArea(
            Guid id,
            string no,
            string name,
            int length,
            int width,
            int positionX,
            int positionZ,
            string titleText,
            int titleFontSize,
            string titleTextColor,
            int titlePositionX,
            int titlePositionZ,
            Guid? tenantId = null)
            : base(id)
        {
            TenantId = tenantId;
            No = no;
            Name = name;
            Length = length;
            Width = width;
            PositionX = positionX;
            PositionZ = positionZ;
            TitleText = titleText;
            TitleFontSize = titleFontSize;
            TitleTextColor = titleTextColor;
            TitlePositionX = titlePositionX;
            TitlePositionZ = titlePositionZ;

            AreaStyles = new Collection<ThreeDHouseAreaStyle>();
            Stores = new Collection<ThreeDHouseStore>();
        }

    }
}
