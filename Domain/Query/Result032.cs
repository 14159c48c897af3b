/*
 * Holds one row of the active-promotions query. The promotion's columns repeat on every row of
 * that promotion, while the group and detail columns change from row to row.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// A row of Query035: a promotion for the point of sale, with one detail (article) of one of its groups.
    /// </summary>
    internal class Result032
    {
        public int PromotionId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Points { get; set; }
        public decimal Price { get; set; }
        public int? Quantity { get; set; }
        public DateTime ValidSinceDate { get; set; }
        public DateTime ValidToDate { get; set; }
        /// <summary>
        /// Minutes are compared together with the dates, so a validity bound is the pair of a day
        /// and a minute.
        /// </summary>
        public int ValidSinceMinute { get; set; }
        public int ValidToMinute { get; set; }
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Holiday { get; set; }
        public bool OnlyLoyal { get; set; }
        public bool MandatoryForAll { get; set; }
        public bool CustomerSpecial { get; set; }
        public int? EnabledForCustomer { get; set; }
        /// <summary>
        /// The group columns are null when the promotion has no group, because of the LEFT JOIN.
        /// </summary>
        public int? PromotionGroupId { get; set; }
        public int? GroupAmount { get; set; }
        public decimal? GroupUnitPrice { get; set; }
        /// <summary>
        /// The detail columns are null when the group has no detail.
        /// </summary>
        public int? PromotionDetailId { get; set; }
        public int? ArticleId { get; set; }
    }

}
