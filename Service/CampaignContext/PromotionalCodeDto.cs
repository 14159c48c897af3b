namespace VallaLio.Solution.SmartLoyalty.Service.CampaignContext
{
    /// <summary>
    /// A promotional code of a campaign
    /// </summary>
    public class PromotionalCodeDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// CampaignId and Campaign name the same campaign, and neither sets the other.
        /// </summary>
        public int CampaignId { get; set; }
        public CampaignDto Campaign { get; set; }
    }
}
