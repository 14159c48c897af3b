/*
 * Abstract base for points log entries, with a date, a note, a point count and an event type code.
 * Subclasses such as CustomerPointsLog add who the points belong to.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.SaleContext;


namespace VallaLio.Solution.LoyaltyApplication.Domain.PointsContext
{
    /// <summary>
    /// Represents a points-log entity type in the system
    /// </summary>
    public abstract class PointsLog : EntityAutoInc
    {
        #region Properties
                
        public DateTimeOffset LogDate { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Plain int, so the type does not exclude negative values.
        /// </summary>
        public int Points { get; set; }

        public string EventTypeCode { get; set; }
        #endregion
    }
}
