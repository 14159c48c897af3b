/*
 * One line of an exchange option group: a quantity of one article, with a key and a navigation
 * property for both the article and the owning group.
 */
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ProductContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeOptionContext
{
    /// <summary>
    /// Represents a OptionExchangeDetail entity type in the system
    /// </summary>
    public class ExchangeOptionDetail : EntityAutoInc
    {
        /// <summary>
        /// Quantity of the referenced article.
        /// </summary>
        public int Amount { get; set; }

        public int ArticleId { get; set; }
        public virtual Article Article { get; set; }

        public int ExchangeOptionGroupId { get; set; }
        public virtual ExchangeOptionGroup ExchangeOptionGroup { get; set; }
    }
}
