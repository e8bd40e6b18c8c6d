/*
 * Join entity binding one room to one plan; its composite key of RoomId and PlanId lets a plan
 * hold each room once.
 */
using Jalrinix.SparePartManagement.StoreRooms;
using System.Data.Common;
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreChecks
{
    /// <summary>
    /// 用于绑定盘点计划和库房的临时实体
    /// </summary>
    public class StoreCheckPlanItem : Entity
    {
        public Guid RoomId { get; set; }
        public StoreRoom Room { set; get; }

        public Guid PlanId { get; set; }

        public override object[] GetKeys()
        {
            return new object[] { RoomId, PlanId };
        }
    }
}
