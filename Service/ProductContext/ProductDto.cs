/*
 * Holds a product with its points value, group id, type code, optional parent product id, units,
 * weight in grams, and sale and disable state; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.ProductContext
{
    /// <summary>
    /// Data of a product
    /// </summary>
    public class ProductDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Points { get; set; }
        public int ProductGroupId { get; set; }
        public string ProductTypeCode { get; set; }
        /// <summary>
        /// A nullable int id of another product, not a ProductDto object.
        /// </summary>
        public int? ParentProduct { get; set; }
        public int RetailingUnits { get; set; }
        public int WeightGrams { get; set; }
        public bool ForSale { get; set; }
        public DateTimeOffset? DisabledDate { get; set; }
        public string DisableNote { get; set; }
    }
}
