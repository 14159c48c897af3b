using VallaLio.Seed.NLayer.Domain;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    /// <summary>
    /// Entidad de grupos de promoción
    /// </summary>
    public class PromotionGroup : EntityAutoInc
    {
        /// <summary>
        /// Copied from the group DTO when the group is created, and overwritten on every update of
        /// an existing group.
        /// </summary>
        public decimal UnitPrice { get; set; }

        public int Amount { get; set; }

        #region Navigations

        /// <summary>
        /// One-to-Many relationship.
        /// </summary>
        public virtual ICollection<PromotionDetail> Details { get; set; }

        /// <summary>
        /// One-to-Many relationship.
        /// </summary>
        public int PromotionId { get; set; }

        /// <summary>
        /// One-to-Many relationship.
        /// </summary>
        public virtual Promotion Promotion { get; set; }

        #endregion Navigations
    }
}
