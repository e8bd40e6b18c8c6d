/*
 * One QR code belonging to a product, linked by ProductId. Several rows can share a product, and
 * Product.AddQrCode keeps their code texts distinct.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 产品二维码，一个产品可能有个二维码
    /// </summary>
    public class ProductQrCode : Entity<Guid>
    {
        public ProductQrCode()
        {
        }

        public ProductQrCode(Guid id, Guid productId, string qrCode)
        {
            Id = id;
            ProductId = productId;
            QrCode = qrCode;
        }
        /// <summary>
        /// 产品Id
        /// </summary>
        public Guid ProductId { get; set; }
        /// <summary>
        /// 产品二维码
        /// </summary>
        public string QrCode { get; set; }
    }
}
