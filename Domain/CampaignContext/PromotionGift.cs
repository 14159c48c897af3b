/*
 * Gift subtype tied to one Promotion and optionally to a CustomerPromotion. The nullable
 * CustomerPromotionId allows a PromotionGift with no customer promotion linked.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using VallaLio.Seed.NLayer.Domain;

    public class PromotionGift : Gift
    {
        public Int32 PromotionId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.PromotionContext.Promotion Promotion { get; set; }
        public Nullable<Int32> CustomerPromotionId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.CustomerContext.CustomerPromotion CustomerPromotion { get; set; }
    }
}
