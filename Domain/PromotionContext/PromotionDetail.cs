using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    /// <summary>
    /// Entidad de detalle de grupo de promoción
    /// </summary>
    public class PromotionDetail : EntityAutoInc
    {
        public int Amount { get; set; }

        /// <summary>
        /// PromotionService sets this from the detail DTO on create and on update. A stored detail
        /// whose id is absent from an update is removed.
        /// </summary>
        public int ArticleId { get; set; }

        #region Navigations

        public virtual Article Article { get; set; }

        /// <summary>
        /// One-to-Many relationship.
        /// </summary>
        public int PromotionGroupId { get; set; }

        /// <summary>
        /// One-to-Many relationship.
        /// </summary>
        public virtual PromotionGroup PromotionGroup { get; set; }

        #endregion Navigations
    }
}
