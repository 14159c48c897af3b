using VallaLio.Solution.SmartLoyalty.Service.ProductContext;

namespace VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext
{
    /// <summary>
    /// An article of an exchange option group
    /// </summary>
    public class ExchangeOptionDetailDto
    {
        public int Id { get; set; }
        /// <summary>
        /// ArticleId and Article name the same article, and neither sets the other.
        /// </summary>
        public int ArticleId { get; set; }
        public ArticleDto Article { get; set; }
    }
}
