namespace VallaLio.Solution.SmartLoyalty.Service.ProductContext
{
    /// <summary>
    /// Data of an article
    /// </summary>
    public class ArticleDto
    {
        /// <summary>
        /// Article ids are int, the type of PromotionDetailDto.ArticleId and
        /// SaleDetailDto.ArticleId.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
