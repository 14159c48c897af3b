/*
 * GiftType subtype that adds a link to one Chance, as an id and a navigation property.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using VallaLio.Seed.NLayer.Domain;

    public class ChanceGiftType : GiftType
    {
        public Int32 ChanceId { get; set; }
        public virtual Chance Chance { get; set; }
    }
}
