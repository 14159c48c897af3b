using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.ProductContext
{
    /// <summary>
    /// Represents a product that earns points when sold.
    /// </summary>
    public class Product : EntityAutoInc
    {
        public string Name { get; set; }
        public int Points { get; set; }
    }
}
