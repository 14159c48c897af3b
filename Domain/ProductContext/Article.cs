using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.ProductContext
{
    /// <summary>
    /// Represents an article of a point of sale.
    /// </summary>
    public class Article : EntityAutoInc
    {
        /// <summary>
        /// Product extends this type. ArticleAdapter copies only Id and Name.
        /// </summary>
        public string Name { get; set; }
    }
}
