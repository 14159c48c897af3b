using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A gift (promotion or chance) won by a customer, with its state
    /// </summary>
    public class CustomerGiftDto
    {
        public int Id { get; set; }
        public DateTimeOffset ActivatedDate { get; set; }
        public DateTimeOffset? ValidToDate { get; set; }
        /// <summary>
        /// GiftState is free text, and a null ValidToDate leaves the gift without an end date.
        /// </summary>
        public string GiftState { get; set; }
        public string PromotionName { get; set; }
    }
}
