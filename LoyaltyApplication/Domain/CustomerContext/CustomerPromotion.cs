/*
 * Assigns a Promotion to a customer by CustomerId, with an optional validity window, optional
 * Active and Disabled timestamps, and optional Quantity and Available counts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.PromotionContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext
{
    public class CustomerPromotion : EntityAutoInc
    {
        public int CustomerId { get; set; }
        public int PromotionId { get; set; }
        public virtual Promotion Promotion { get; set; }
        public DateTimeOffset? ValidSinceDate { get; set; }
        public DateTimeOffset? ValidToDate { get; set; }
        public DateTimeOffset? Active { get; set; }
        public DateTimeOffset? Disabled { get; set; }
        /// <summary>
        /// Both counts are nullable, so any reader must handle null separately from zero.
        /// </summary>
        public int? Quantity { get; set; }
        public int? Available { get; set; }
    }
}
