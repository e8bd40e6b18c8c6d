/*
 * Records that a user checked a given item of a stock check form, with the user id, an optional
 * user name and the check time. The parameterless constructor leaves every value at its default.
 * The other constructor passes the id to the base and sets each remaining field.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    public class StoreCheckFormUser : Entity<Guid>
    {
        /// <summary>
        /// 记录人
        /// </summary>
        public Guid UserId { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// checkformid
        /// </summary>
        public Guid FormId { get; set; }

        /// <summary>
        /// checkitem id
        /// </summary>
        public Guid FormItemId { get; set; }

        /// <summary>
        /// 重新扫描时间
        /// </summary>
        public DateTime CheckTime { get; set; }

        public StoreCheckFormUser()
        {
        }

        public StoreCheckFormUser(Guid id, Guid formId, Guid formItemId, Guid userId, DateTime checkTime, string userName = null) : base(id)
        {
            FormId = formId;
            UserId = userId;
            FormItemId = formItemId;
            UserName = userName;
            CheckTime = checkTime;
        }
    }
}
