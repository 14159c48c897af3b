using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A movement of a customer's points, with the balance after it
    /// </summary>
    public class PointsMovementsDto
    {
        public DateTimeOffset Date { get; set; }
        public int Points { get; set; }
        public string EventTypeCode { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// A separate stored value, not computed from Points in this class.
        /// </summary>
        public int AccumulatedPoints { get; set; }
    }
}
