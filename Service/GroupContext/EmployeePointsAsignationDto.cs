using System;

namespace VallaLio.Solution.SmartLoyalty.Service.GroupContext
{
    /// <summary>
    /// Gift points for one employee (a customer); PointsToAsign overrides the common points
    /// </summary>
    public class EmployeePointsAsignationDto
    {
        /// <summary>
        /// Nullable, so an entry can carry no amount of its own.
        /// </summary>
        public Guid CustomerId { get; set; }
        public int? PointsToAsign { get; set; }
        public DateTimeOffset? LastDateAsignment { get; set; }
    }
}
