using System;

namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// A promotion sold in a new sale
    /// </summary>
    public class SalePromotionDto
    {
        /// <summary>
        /// A Guid, so SaleDetailDto.SalePromotionId can refer to it.
        /// </summary>
        public Guid Id { get; set; }
        public int PromotionId { get; set; }
    }
}
