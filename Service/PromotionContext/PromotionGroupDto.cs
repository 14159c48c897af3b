using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.PromotionContext
{
    /// <summary>
    /// A group of articles of a promotion
    /// </summary>
    public class PromotionGroupDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Amount is an int count; UnitPrice is decimal, like PromotionDto.Price.
        /// </summary>
        public int Amount { get; set; }
        public decimal UnitPrice { get; set; }
        public List<PromotionDetailDto> Details { get; set; }
    }
}
