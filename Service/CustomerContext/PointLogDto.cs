using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// An entry of a customer's points log
    /// </summary>
    public class PointLogDto
    {
        public int Id { get; set; }
        public Guid CustomerId { get; set; }
        public string EventTypeCode { get; set; }
        public DateTimeOffset LogDate { get; set; }
        /// <summary>
        /// Points is a signed int, so an entry can hold a negative amount.
        /// </summary>
        public int Points { get; set; }
        public string Note { get; set; }
    }
}
