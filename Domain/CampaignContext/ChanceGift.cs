/*
 * Gift subtype that adds a required link to a Chance and an optional link to a CustomerChance,
 * kept as a nullable id plus a navigation property.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using VallaLio.Seed.NLayer.Domain;

    public class ChanceGift :Gift
    {
        public Int32 ChanceId { get; set; }
        public virtual Chance Chance { get; set; }
        public Nullable<Int32> CustomerChanceId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.CustomerContext.CustomerChance CustomerChance { get; set; }
    }
}
