namespace VallaLio.Solution.SmartLoyalty.Service.RegionContext
{
    /// <summary>
    /// Data of a location of a region
    /// </summary>
    public class RegionLocationDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Holds the RegionBaseDto.Id of the owning region.
        /// </summary>
        public int RegionId { get; set; }
        public int LocationId { get; set; }
        public string Name { get; set; }
        public string StateName { get; set; }
    }
}
