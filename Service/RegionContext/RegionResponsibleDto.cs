using System;
using VallaLio.Solution.SmartLoyalty.Service.GroupContext;

namespace VallaLio.Solution.SmartLoyalty.Service.RegionContext
{
    /// <summary>
    /// Data of a responsible of a region
    /// </summary>
    public class RegionResponsibleDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Holds the Guid GroupStaffDto.Id; GroupStaff may be null.
        /// </summary>
        public Guid GroupStaffId { get; set; }
        public GroupStaffDto GroupStaff { get; set; }
    }
}
