using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.ProductContext
{
    /// <summary>
    /// Represents a product that earns points when sold; it is the article that sales, promotions and exchange options name.
    /// </summary>
    public class Product : Article
    {
        public string Description { get; set; }
        public int Points { get; set; }
        public int ProductGroupId { get; set; }
        public virtual ProductGroup ProductGroup { get; set; }
        public string ProductTypeCode { get; set; }
        /// <summary>
        /// The int key of another product, not a navigation property.
        /// </summary>
        public int? ParentProduct { get; set; }
        public int RetailingUnits { get; set; }
        public int WeightGrams { get; set; }
        public bool ForSale { get; set; }
        /// <summary>
        /// Set together with DisableNote. UpdateProduct rejects a DisabledDate without a note and
        /// keeps the first disabling date.
        /// </summary>
        public DateTimeOffset? DisabledDate { get; set; }
        public string DisableNote { get; set; }
    }
}
