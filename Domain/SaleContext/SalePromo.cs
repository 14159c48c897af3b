/*
 * Ties a Promotion, by both id and reference, to a collection of SaleDetail lines.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    public class SalePromo : EntityAutoInc
    {
        /// <summary>
        /// Nothing here initialises the collection, so it stays null until it is set.
        /// </summary>
        public virtual ICollection<SaleDetail> Details { get; set; }
        public int PromotionId { get; set; }
        public virtual Promotion Promotion { get; set; }
    }
}
