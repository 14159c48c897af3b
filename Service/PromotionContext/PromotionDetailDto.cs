using VallaLio.Solution.SmartLoyalty.Service.ProductContext;

namespace VallaLio.Solution.SmartLoyalty.Service.PromotionContext
{
    /// <summary>
    /// An article of a promotion group
    /// </summary>
    public class PromotionDetailDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Holds ArticleDto.Id; Article is a separate reference and may be null.
        /// </summary>
        public int ArticleId { get; set; }
        public ArticleDto Article { get; set; }
    }
}
