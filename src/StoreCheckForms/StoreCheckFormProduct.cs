/*
 * Links a product to a form under a composite key of ProductId and FormId, with a sort position
 * and an integer check state: 0 pending, 1 checked, -1 canceled.
 */
using System;
using Jalrinix.SparePartManagement.Products;
using JetBrains.Annotations;
using Volo.Abp;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    public class StoreCheckFormProduct : Entity
    {
        public Guid ProductId { get; set; }

        public Product Product { get; set; }

        public Guid FormId { get; set; }

        public int CheckStatus { get; private set; }

        public virtual void SetCheckStatus(int checkStatus)
        {
            CheckStatus = checkStatus;
        }

        public virtual void Cancel()
        {
            SetCheckStatus(-1);
        }

        public virtual bool IsChecked => CheckStatus == 1;

        public virtual bool IsCanceled => CheckStatus == -1;

        public virtual bool IsPending => CheckStatus == 0;

        /// <summary>
        /// Sets 1 directly, overwriting any earlier state, including -1.
        /// </summary>
        public void Check()
        {
            CheckStatus = 1;
        }

        public int Sort { get; set; }

        private StoreCheckFormProduct()
        {
        }

        public StoreCheckFormProduct(
            [NotNull] Guid formId,
            [NotNull] Guid productId,
            int sort = 0,
            int checkStatus = 0)
        {
            ProductId = productId;
            FormId = formId;
            Sort = sort;
            CheckStatus = checkStatus;
        }

        /// <summary>
        /// The composite key lets a product appear once per form, matching AddProduct's duplicate
        /// check.
        /// </summary>
        public override object[] GetKeys()
        {
            return new object[] { ProductId, FormId };
        }
    }
}
