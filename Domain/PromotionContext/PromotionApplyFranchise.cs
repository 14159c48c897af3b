using System;
using System.Linq;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Service;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.CodeTable;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    /// <summary>
    /// Represents a promotion apply entity 
    /// </summary>
    public class PromotionApplyFranchise : EntityAutoInc
    {
        /// <summary>
        /// Gets or sets the promotion.
        /// </summary>
        public int PromotionId { get; set; }

        /// <summary>
        /// Gets or sets the promotion.
        /// </summary>
        public virtual Promotion Promotion { get; set; }

        /// <summary>
        /// Gets or sets the branch office.
        /// </summary>
        public Guid BranchOfficeId { get; set; }

        /// <summary>
        /// Gets or sets the branch office.
        /// </summary>
        public virtual BranchOffice BranchOffice { get; set; }

        /// <summary>
        /// Get or set the valid since date, from when it will be active
        /// </summary>
        public DateTime? ValidSinceDate { get; set; }

        /// <summary>
        /// Get or set the valid to date, until when it will be active
        /// </summary>
        public DateTime? ValidToDate { get; set; }

        /// <summary>
        /// Gets or sets the date of effective activation of promotion.
        /// </summary>
        public DateTimeOffset? ActivatedDate { get; set; }

        /// <summary>
        /// Gets or sets the date of effective deactivation of promotion.
        /// </summary>
        public DateTimeOffset? DeactivatedDate { get; set; }

        /// <summary>
        /// Gets or sets the note of deactivation of promotion.
        /// </summary>
        public string DeactivateNote { get; set; }
    }

}
