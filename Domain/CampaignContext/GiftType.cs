/*
 * Base entity for ChanceGiftType and PromotionGiftType, with a name, a Single Percent value and an
 * owning CampaignId.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using VallaLio.Seed.NLayer.Domain;

    public class GiftType :EntityAutoInc 
    {
        public String Name { get; set; }
        public Single Percent { get; set; }
        public Int32 CampaignId { get; set; }
    }
}
