/*
 * Holds a spare-part product as a tenant-scoped, soft-deletable audited aggregate. It carries
 * descriptive data, supplier, category and factory links, stock figures and a list of QR codes.
 * The full constructor length-checks the text fields and starts an empty QR code list, and
 * ProductManager.SetQrCodeAsync later copies the single QrCode value into that list. ChildCount
 * and CurrentStock change only through their methods. The QR code methods return the product so
 * calls can be chained.
 */
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductFactories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Suppliers;
using Jalrinix.SparePartManagement.Units;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.Products
{
    public class Product : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Product()
        {
            // Both constructors create the list, so AddQrCode and RemoveQrCode run on a real
            // collection unless QrCodes is reassigned through its public setter.
            QrCodes = new System.Collections.ObjectModel.Collection<ProductQrCode>();
        }
        public Product(
        Guid id,
        [NotNull] string name,
        string productCode = null,
        Guid? supplierId = null,
        Guid? productCategoryId = null,
        Guid? productFactoryId = null,
        string specification = null,
        string qrCode = null,
        string unit = null,
        WarrantyTypes warrantyType = WarrantyTypes.NonWarranty,
        bool? isMustReturned = null,
        bool isSupportScanning = false,
        string images = null,
        decimal? price = null,
        decimal? singleLimit = null,
        string remark = null,
        int? warranty = null,
          Guid? parentId = null,
         Guid? tenantId = null

        )
        {
            Id = id;
            // A null name throws. Name, specification, remark, QR code, unit and product code are
            // then capped at 512, 512, 2048, 1024, 255 and 128 characters.
            Check.NotNull(name, nameof(name));
            Check.Length(name, nameof(name), 512);
            Check.Length(specification, nameof(specification), 512);
            Check.Length(remark, nameof(remark), 2048);
            Check.Length(qrCode, nameof(qrCode), 1024);
            Check.Length(unit, nameof(unit), 255);
            Check.Length(productCode, nameof(productCode), 128);
            Name = name;
            Specification = specification;
            Remark = remark;
            QrCode = qrCode;
            Unit = unit;
            WarrantyType = warrantyType;
            IsMustReturned = isMustReturned;
            IsSupportScanning = isSupportScanning;
            ProductCode = productCode;
            Images = images;
            Price = price;
            SingleLimit = singleLimit;
            Warranty = warranty;
            SupplierId = supplierId;
            ProductCategoryId = productCategoryId;
            ProductFactoryId = productFactoryId;
            ParentId = parentId;
            TenantId = tenantId;
            QrCodes = new System.Collections.ObjectModel.Collection<ProductQrCode>();
        }
        /// <summary>
        /// TenantId comes from IMultiTenant, so ABP's multi-tenancy filter limits queries to the
        /// current tenant's products.
        /// </summary>
        public virtual Guid? TenantId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Specification { get; set; }
        public virtual string Remark { get; set; }
        public virtual decimal? Price { get; set; }
        /// <summary>
        /// Set only by the constructor. AddQrCode and RemoveQrCode change the QrCodes list, not
        /// this field.
        /// </summary>
        public virtual string QrCode { get; private set; }
        /// <summary>
        /// 可能存在多个二维码
        /// </summary>
        public virtual ICollection<ProductQrCode> QrCodes { get; set; }
        public virtual decimal? SingleLimit { get; set; }
        public virtual string Unit { get; set; }
        public virtual Unit UnitEntity { get; set; }
        public virtual int? Warranty { get; set; }
        public virtual WarrantyTypes WarrantyType { get; set; }
        public virtual bool? IsMustReturned { get; set; }
        public virtual bool IsSupportScanning { get; set; }

        public virtual string? ProductCode { get; set; }

        [CanBeNull]
        public virtual string Images { get; set; }

        public Guid? SupplierId { get; set; }
        public Guid? ProductCategoryId { get; set; }

        public Guid? ProductFactoryId { get; set; }
        public virtual decimal MinStock { get; set; }
        public virtual decimal MaxStock { get; set; }
        /// <summary>
        /// Links a product to a parent product. ChildCount on the parent is kept separately by the
        /// two count methods and is not derived from this field.
        /// </summary>
        public virtual Guid? ParentId { get; set; }
        public virtual decimal? MinStockOfUnit { get; set; }
        /// <summary>
        /// Changed only by SetChildCount, which overwrites, and IncreaseChildCount, which adds one.
        /// There is no decrement.
        /// </summary>
        public virtual int ChildCount { get; private set; }
        public virtual void SetChildCount(int count)
        {
            ChildCount = count;
        }
        public virtual void IncreaseChildCount()
        {
            ChildCount++;
        }
        public virtual decimal CurrentStock { get; private set; }
        /// <summary>
        /// Clamps at zero: -3 or 0 stores 0, while 12.5 stores 12.5. Returns the product for
        /// chaining.
        /// </summary>
        public virtual Product SetCurrentStock(decimal currentStock)
        {
            if (currentStock <= decimal.Zero)
            {
                CurrentStock = decimal.Zero;

            }
            else
            {
                CurrentStock = currentStock;
            }
            return this;
        }
        
        /// <summary>
        /// Skips a code whose text is already in the list, so adding "A" twice keeps one entry even
        /// when the two ProductQrCode objects have different Ids.
        /// </summary>
        public virtual Product AddQrCode(ProductQrCode qrCode)
        {
            if (!QrCodes.Any(x => x.QrCode == qrCode.QrCode))
            { 
                QrCodes.Add(qrCode);
            }
            return this;
        }
        /// <summary>
        /// Removes every entry with exactly that text. A code not in the list leaves the list
        /// unchanged.
        /// </summary>
        public virtual Product RemoveQrCode(string qrCode)
        {
            QrCodes.RemoveAll(x => x.QrCode == qrCode);
            return this;
        }

        public string WorkUse { get; set; }
    }
}
