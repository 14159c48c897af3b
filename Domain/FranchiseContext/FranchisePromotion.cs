/*
 * Links a Promotion to a branch office by BranchOfficeId, with an optional validity window and
 * optional Active and Disabled timestamps.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class FranchisePromotion : EntityAutoInc
    {
        public int PromotionId { get; set; }
        public virtual Promotion Promotion { get; set; }
        /// <summary>
        /// Only the id is held here; unlike PromotionId, there is no matching BranchOffice
        /// reference.
        /// </summary>
        public int BranchOfficeId { get; set; }
        public DateTimeOffset? ValidSinceDate { get; set; }
        public DateTimeOffset? ValidToDate { get; set; }
        public DateTimeOffset? Active { get; set; }
        public DateTimeOffset? Disabled { get; set; }
    }
}
