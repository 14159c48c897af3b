namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using VallaLio.Seed.NLayer.TransferObject;
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Seed.NLayer.Application;
    using VallaLio.Seed.Core;
    using VallaLio.Solution.SmartLoyalty.Service.CampaignContext;

    public class Chance : EntityAutoInc
    {
        public int Amount { get; set; }
        public Int32 ArticleId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.ProductContext.Article Article { get; set; }
    }
}
