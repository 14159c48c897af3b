/*
 * Stored sale made at one branch office on SaleDate, holding its detail lines and the promotions
 * applied to it. The customer, customer card and payment type are optional. Two separate nullable
 * references point at CustomerPointsLog, PointsLog and InvalidatedPointsLog, so one sale can refer
 * to two different log entries.
 */
using System;
using System.Collections.Generic;

using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using System.ComponentModel.DataAnnotations.Schema;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    public class Sale : EntityAutoInc
    {
        public DateTimeOffset SaleDate { get; set; }
        public bool Delivery { get; set; }

        public Guid BranchOfficeId { get; set; }
        public virtual BranchOffice BranchOffice { get; set; }

        /// <summary>
        /// SaleDetail rows can also point at a SalePromotion, so a line may be reachable both from
        /// here and from SalePromotions.
        /// </summary>
        public virtual ICollection<SaleDetail> Detail { get; set; }
        public virtual ICollection<SalePromotion> SalePromotions { get; set; }

        /// <summary>
        /// All the foreign keys from here down are nullable, so a sale can be stored with no
        /// customer, card or points log.
        /// </summary>
        public Guid? CustomerId { get; set; }
        public virtual Customer Customer { get; set; }

        public int? CustomerCardId { get; set; }
        public virtual CustomerCard CustomerCard { get; set; }

        public int? PointsLogId { get; set; }
        public virtual CustomerPointsLog PointsLog { get; set; }

        public int? InvalidatedPointsLogId { get; set; }
        public virtual CustomerPointsLog InvalidatedPointsLog { get; set; }

        public string PaymentTypeCode { get; set; }

        public virtual SalePendingAffiliate SalePendingAffiliate { get; set; }
    }
}
