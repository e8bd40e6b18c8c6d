using System;
using System.ComponentModel.DataAnnotations;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities;

#nullable enable

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    ///     领料单附件
    /// </summary>
    public class RequestFormAttachment : Entity
    {
        /// <summary>
        /// Private parameterless constructor kept for object materialization.
        /// </summary>
        private RequestFormAttachment()
        {
        }

        /// <summary>
        ///  领料单附件
        /// </summary>
        /// <param name="requestFormId">使用场景Id</param>
        /// <param name="fileToken">文件Token</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="fileSize">文件大小(字节)</param>
        /// <param name="fileType">文件类型</param>
        public RequestFormAttachment(
            Guid requestFormId,
            string fileToken,
            string? fileName = null,
            int fileSize = 0,
            string? fileType = null)
        {
            // FileToken is declared non-nullable but is not checked here, so a null passes
            // through.
            RequestFormId = requestFormId;
            FileToken = fileToken;
            FileName = fileName;
            FileSize = fileSize;
            FileType = fileType;
        }

        /// <summary>
        ///     本体Id
        /// </summary>
        public virtual Guid RequestFormId { get; set; }

        /// <summary>
        ///     文件名
        /// </summary>
        public virtual string? FileName { get; set; }

        /// <summary>
        ///     文件Token
        /// </summary>
        public virtual string FileToken { get; set; } = null!;


        /// <summary>
        ///     文件大小
        /// </summary>
        public virtual int FileSize { get; set; }

        /// <summary>
        ///     文件类型
        /// </summary>
        public virtual string? FileType { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        /// <returns></returns>
        public override object[] GetKeys()
            => new object[] { RequestFormId, FileToken };
    }
}
