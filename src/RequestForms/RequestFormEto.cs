using System;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// 申请单的分布式实体事件参数
    /// </summary>
    [Serializable]
    public class RequestFormEto
    {
        public Guid Id { get; set; }

        public Guid? TenantId { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 批次
        /// </summary>
        public string Batch { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public RequestFormType FormType { get; set; }

        /// <summary>
        /// 当前状态
        /// </summary>
        public RequestFormState State { get; set; }
    }
}
