using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// 领料单入库关系
    /// </summary>
    public class RequestFactory : Entity
    {
        /// <summary>
        /// 领料单
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// 入库单
        /// </summary>
        public Guid FactoryId { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        /// <returns></returns>
        public override object[] GetKeys()
            => new object[] { RequestId, FactoryId };
    }
}
