/*
 * Entity granting a Promotion to a Customer, with an optional validity window, activation and
 * deactivation data, quantity counters and a linked Sale.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using System;
    using VallaLio.Seed.NLayer.Domain;
    using System.ComponentModel.DataAnnotations;

    public class CustomerPromotion : EntityAutoInc 
    {

        public Guid CustomerId { get; set; }
        public virtual Customer Customer { get; set; }
        public Int32 PromotionId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.PromotionContext.Promotion Promotion { get; set; }
        public DateTime? ValidSinceDate { get; set; }
        /// <summary>
        /// Both this and ActivatedDate must be set, or AdaptToCustomerGiftDto returns null. That
        /// method also compares this date with DateTime.Today to decide expiry.
        /// </summary>
        public DateTime? ValidToDate { get; set; }
        public DateTimeOffset? ActivatedDate { get; set; }
        /// <summary>
        /// When set, this takes precedence over SaleId and expiry in the gift state.
        /// </summary>
        public DateTimeOffset? DeactivatedDate { get; set; }
        public String DeactivateNote { get; set; }
        public Int32? Quantity { get; set; }
        public Int32? Available { get; set; }
        public Int32? SaleId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.SaleContext.Sale Sale { get; set; }
    }
}
