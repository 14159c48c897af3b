/*
 * Records one application of a promotional code at a given date, linking it to an optional
 * customer and carrying UidCode and UidSerie strings.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;

namespace VallaLio.Solution.SmartLoyalty.Service.CampaignContext
{
    /// <summary>
    /// A promotional code applied by a person
    /// </summary>
    public class CampaignPromotionalCodeDto
    {
        public int Id { get; set; }
        public DateTimeOffset ApplyDate { get; set; }
        public CustomerDto Customer { get; set; }
        /// <summary>
        /// Nullable, so an application can exist without a customer; nothing keeps it in step with
        /// Customer.
        /// </summary>
        public Guid? CustomerId { get; set; }
        public PromotionalCodeDto PromotionalCode { get; set; }
        public int PromotionalCodeId { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
    }
}
