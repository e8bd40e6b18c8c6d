using System;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    public static class StoreCheckFormExtensions
    {
        /// <summary>
        /// Copies header fields and tenant only: items, users, products, batch and process instance
        /// are left out, and the copy always starts as 待提交. RoomId must have a value or .Value
        /// throws.
        /// </summary>
        public static StoreCheckForm Copy(
            this StoreCheckForm form,
            Guid newId
        )
        {
            return new StoreCheckForm(newId,
                form.RoomId.Value,
                form.UserId,
                form.UserName,
                form.PlanId,
                form.JobId,
                StoreCheckFormStatus.待提交,
                form.Remark,
                form.Title,
                form.CheckBegin,
                form.CheckEnd)
            {
                TenantId = form.TenantId
            };
        }

    }

}
