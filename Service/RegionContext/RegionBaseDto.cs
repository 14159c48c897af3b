/*
 * Holds a region's id, code, name and description; RegionDto adds its location and responsible
 * lists.
 */
namespace VallaLio.Solution.SmartLoyalty.Service.RegionContext
{
    /// <summary>
    /// Data of a region
    /// </summary>
    public class RegionBaseDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
