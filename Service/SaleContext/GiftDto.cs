using System;

namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// A promotion gift or a chance gift won with a sale
    /// </summary>
    public class GiftDto
    {
        /// <summary>
        /// AssignedDate is the only non-nullable field.
        /// </summary>
        public DateTimeOffset AssignedDate { get; set; }
        public Guid? CustomerId { get; set; }
        public int? CustomerPromotionId { get; set; }
        public int? CustomerChanceId { get; set; }
        public int? ChanceId { get; set; }
        public DateTimeOffset? InvalidatedDate { get; set; }
        public string PromotionGiftType { get; set; }
        public int? PromotionId { get; set; }
        public int? SaleId { get; set; }
    }
}
