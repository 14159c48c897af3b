namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// The row of Query045.
    /// </summary>
    internal class Result045
    {
        /// <summary>
        /// Zero, not null, when the customer has no valid sales.
        /// </summary>
        public int SalesQuantity { get; set; }
    }

}
