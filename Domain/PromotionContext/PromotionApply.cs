/*
 * Abstract base for a rule that links a promotion, through PromotionId, to a target added by one
 * of the subclasses. Each rule has an Include flag, its own validity window, and activation and
 * deactivation data.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    public abstract class PromotionApply : EntityAutoInc
    {
        public int PromotionId { get; set; }

        public virtual Promotion Promotion { get; set; }

        public bool Include { get; set; }

        public DateTimeOffset? ValidSinceDate { get; set; }
        /// <summary>
        ///Fecha Hasta
        /// </summary>
        public DateTimeOffset? ValidToDate { get; set; }
        /// <summary>
        /// Fecha de Activación
        /// </summary>
        public DateTimeOffset ActivatedDate { get; set; }

        /// <summary>
        /// A set value makes AdaptToPromotionDto drop the rule.
        /// </summary>
        public DateTimeOffset? DeactivatedDate { get; set; }

        public string DeactivateNote { get; set; }

    }
}
