namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// The row of Query048: the secondary gift the sale gave its customer, or null.
    /// </summary>
    internal class Result048
    {
        /// <summary>
        /// Null when no free gift qualified or the sale or customer already had one.
        /// </summary>
        public int? GiftId { get; set; }
    }

}
