namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure
{
    /// <summary>
    /// Value of a measure for one member of each of two dimensions
    /// </summary>
    public class TwoDimension<TId1, TId2, TValue>
    {
        /// <summary>
        /// Id1 and Id2 are keys of two different dimensions of the same report.
        /// </summary>
        public TId1 Id1 { get; set; }
        public TId2 Id2 { get; set; }
        public TValue Value { get; set; }
    }
}
