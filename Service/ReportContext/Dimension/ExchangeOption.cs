namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension
{
    /// <summary>
    /// Exchange option dimension of a report
    /// </summary>
    public class ExchangeOption
    {
        /// <summary>
        /// The int that is Id2 of Report002's CountExchanges.
        /// </summary>
        public int ExchangeOptionId { get; set; }
        public string ExchangeOptionName { get; set; }
    }
}
