/*
 * Two types: an entity recording a product's current, before and after quantities for one form,
 * and a plain holder pairing a form with a list of such snapshots. The entity's constructors take
 * no id, so Id keeps its default unless set elsewhere.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreForms
{
    /// <summary>
    ///     出入库单备件快照
    /// </summary>
    public class StoreFormProductSnapshoot : Entity<Guid>
    {
        public StoreFormProductSnapshoot()
        {
        }

        /// <summary>
        /// All three quantities are stored as given; none is derived from the others.
        /// </summary>
        public StoreFormProductSnapshoot(Guid productId, Guid formId, decimal currentNum, decimal afterNum,
            decimal beforeNum)
        {
            ProductId = productId;
            FormId = formId;
            CurrentNum = currentNum;
            AfterNum = afterNum;
            BeforeNum = beforeNum;
        }


        /// <summary>
        ///     出入库单Id
        /// </summary>
        public Guid FormId { get; set; }

        /// <summary>
        ///     备件Id
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        ///     当前数量
        /// </summary>
        public decimal CurrentNum { get; set; }

        /// <summary>
        ///     出入库后的数量
        /// </summary>
        public decimal AfterNum { get; set; }

        /// <summary>
        ///     出入库前的数量
        /// </summary>
        public decimal BeforeNum { get; set; }
    }


    /// <summary>
    /// 入库单及值快照
    /// </summary>
    public class StoreFormWithProductSnapshoot
    {
        /// <summary>
        /// 入库单
        /// </summary>
        public StoreForm Form { set; get; }
        /// <summary>
        /// 快照备件
        /// </summary>
        public List<StoreFormProductSnapshoot> Snapshoots { get; set; }
    }
}
