namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure
{
    /// <summary>
    /// Value of a measure for one member of one dimension
    /// </summary>
    public class OneDimension<TId1, TValue>
    {
        /// <summary>
        /// Id1 holds the key of a dimension entry, e.g. a BranchOfficeId.
        /// </summary>
        public TId1 Id1 { get; set; }
        public TValue Value { get; set; }
    }
}
