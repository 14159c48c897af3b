/*
 * Entity tying a gift at a location to a campaign. The win date, customer, sale and assigned date
 * are all nullable, so a row can exist before any of them is linked.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using System;
    using VallaLio.Seed.NLayer.Domain;
    
    public class SecondaryGift : EntityAutoInc 
    {
        public Int32 LocationId { get; set; }
        public DateTimeOffset? GiftWonDate { get; set; }
        public Guid? CustomerId { get; set; }
        public Int32? SaleId { get; set; }
        public DateTimeOffset? AssignedDate { get; set; }
        public Int32 CampaignId { get; set; }
    }
}
