namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// A row of Query034: one redemption of a promotion.
    /// </summary>
    internal class Result034
    {
        /// <summary>
        /// One row per matching sale promotion, so the same id repeats once per redemption.
        /// </summary>
        public int PromotionId { get; set; }
    }

}
