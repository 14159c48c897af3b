namespace VallaLio.Solution.SmartLoyalty.Service.BaseDto
{
    /// <summary>
    /// Data of a point of interest: a position and its bounds
    /// </summary>
    public class PoiDto
    {
        public int Id { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        /// <summary>
        /// The four bounds are nullable, so a point can have a position without bounds.
        /// </summary>
        public double? North { get; set; }
        public double? South { get; set; }
        public double? East { get; set; }
        public double? West { get; set; }
    }
}
