namespace VallaLio.Solution.SmartLoyalty.Service.ProductContext
{
    /// <summary>
    /// Data of a product group
    /// </summary>
    public class ProductGroupDto
    {
        /// <summary>
        /// The int key that ProductDto.ProductGroupId holds.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
