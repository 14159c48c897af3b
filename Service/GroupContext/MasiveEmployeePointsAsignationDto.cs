using System;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.GroupContext
{
    /// <summary>
    /// Gift points for many employees at once
    /// </summary>
    public class MasiveEmployeePointsAsignationDto
    {
        /// <summary>
        /// The common amount; e.g. 100 here with an entry whose PointsToAsign is 250 gives that
        /// employee 250.
        /// </summary>
        public int MasivePoints { get; set; }
        public DateTimeOffset? LastDateMasiveAsignment { get; set; }
        public List<EmployeePointsAsignationDto> EmployeePointsAsignation { get; set; }
    }
}
