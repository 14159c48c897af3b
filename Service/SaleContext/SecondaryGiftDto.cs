using System;

namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// A secondary gift won with a sale
    /// </summary>
    public class SecondaryGiftDto
    {
        public DateTimeOffset? AssignedDate { get; set; }
        /// <summary>
        /// CampaignId and LocationId are not nullable, so unset ones read 0.
        /// </summary>
        public int CampaignId { get; set; }
        public Guid? CustomerId { get; set; }
        public DateTimeOffset? GiftWonDate { get; set; }
        public int LocationId { get; set; }
        public int? SaleId { get; set; }
    }
}
