/*
 * One line of a sale, holding an integer Amount and its owning Sale. It can also link to the
 * SalePromotion it falls under. It identifies the article through an optional Article id and a
 * PosArticleRef string.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    public class SaleDetail : EntityAutoInc
    {
        public int Amount { get; set; }

        public int SaleId { get; set; }
        public virtual Sale Sale { get; set; }

        public Guid? SalePromotionId { get; set; }
        public virtual SalePromotion SalePromotion { get; set; }

        public int? ArticleId { get; set; }
        public virtual Article Article { get; set; }
        public string PosArticleRef { get; set; }
    }
}
