using System;
using VallaLio.Solution.SmartLoyalty.Domain.PointsContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    /// <summary>
    /// Represents a points movement of a branch office.
    /// </summary>
    public class BranchOfficePointsLog : PointsLog
    {
        /// <summary>
        /// Key of the branch office whose points moved.
        /// </summary>
        public Guid BranchOfficeId { get; set; }
    }
}
