/*
 * Holds a campaign's name, description and dates; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CampaignContext
{
    /// <summary>
    /// Data of a campaign
    /// </summary>
    public class CampaignDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        /// <summary>
        /// These three dates are nullable, so a campaign may lack an activation date or either
        /// validity bound; CreatedDate is not nullable.
        /// </summary>
        public DateTimeOffset? ActivatedDate { get; set; }
        public DateTimeOffset? ValidSince { get; set; }
        public DateTimeOffset? ValidTo { get; set; }
    }
}
