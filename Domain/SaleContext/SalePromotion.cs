/*
 * One promotion applied to one sale, keyed by Guid, with the detail lines attributed to it.
 */
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    public class SalePromotion : EntityGuid
    {
        public virtual ICollection<SaleDetail> Detail { get; set; }

        public int PromotionId { get; set; }
        public virtual Promotion Promotion { get; set; }

        public int SaleId { get; set; }
        /// <summary>
        /// Sale is declared without virtual, unlike Promotion and Detail.
        /// </summary>
        public Sale Sale { get; set; }
    }
}
