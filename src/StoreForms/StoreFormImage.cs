/*
 * Describes one file attached to a store form, holding the form id, an optional item id, file
 * metadata and a signature flag. StoreForm.AddImage builds these with the form's own Id and skips
 * a token that form already holds.
 */
using Jalrinix.AbpExtensions.Core.Files;
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreForms
{
    /// <summary>
    /// 单据图片
    /// </summary>
    public class StoreFormImage : Entity, IFileDescriptor
    {
        public StoreFormImage() { }
        public StoreFormImage(Guid formId, string fileToken,
            string fileName = null,
            long fileSize = 0,
            string fileContentType = null,
            Guid? itemId = null,
            bool isSignature = false)
        {
          FormId = formId;
          FileToken = fileToken;
          ItemId = itemId;
          FileName = fileName;
          FileSize = fileSize;
          FileContentType = fileContentType;

          IsSignature = isSignature;
        }


        /// <summary>
        /// 文件令牌
        /// </summary>
        public string FileToken { get; set; }

        /// <summary>
        /// 单据ID
        /// </summary>
        public Guid FormId { get; set; }

        /// <summary>
        /// 单据明细
        /// </summary>
        public Guid? ItemId { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public string FileContentType { get; set; }

        /// <summary>
        /// 是否是签名
        /// </summary>
        public bool IsSignature { get; set; }

        /// <summary>
        /// The key is the token plus the form id, with no surrogate id, so one file token may
        /// appear on many forms but only once per form, which matches the duplicate check in
        /// StoreForm.AddImage.
        /// </summary>
        public override object[] GetKeys()
        {
            return new object[] { FileToken, FormId };
        }
    }
}
