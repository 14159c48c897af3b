/*
 * Entity holding an integer Amount tied to one Article, through both ArticleId and the Article
 * navigation property.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using VallaLio.Seed.NLayer.Domain;

    public class Chance : EntityAutoInc
    {
        public int Amount { get; set; }
        public Int32 ArticleId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.ProductContext.Article Article { get; set; }
    }
}
