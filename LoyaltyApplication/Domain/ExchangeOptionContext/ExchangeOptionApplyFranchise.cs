/*
 * Links an exchange option to a branch office, with an optional validity window, activation and
 * deactivation timestamps, and a note for the deactivation, so the option is recorded per branch.
 */
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ProductContext;
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeOptionContext 
{
    public class ExchangeOptionApplyFranchise : EntityAutoInc
    {
        public int ExchangeOptionId { get; set; }
        public virtual ExchangeOption ExchangeOption { get; set; }
        public Guid BranchOfficeId { get; set; }
        public virtual BranchOffice BranchOffice { get; set; }

        /// <summary>
        /// Both bounds are nullable, so either may be absent.
        /// </summary>
        public DateTime? ValidSinceDate { get; set; }
        public DateTime? ValidToDate { get; set; }

        public DateTimeOffset? ActivatedDate { get; set; }

        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
    }
}
