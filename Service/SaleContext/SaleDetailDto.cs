using System;

namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// An item of a new sale
    /// </summary>
    public class SaleDetailDto
    {
        /// <summary>
        /// Holds a SalePromotionDto.Id of the same sale.
        /// </summary>
        public Guid? SalePromotionId { get; set; }
        public int? ArticleId { get; set; }
        public int Amount { get; set; }
        public string PosArticleRef { get; set; }
    }
}
