using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.FranchiseContext
{
    /// <summary>
    /// Data to save a franchise staff member with the roles of its login
    /// </summary>
    public class FranchiseStaffSaveDto : FranchiseStaffDto
    {
        /// <summary>
        /// Roles are plain strings, and a null list is not the same as an empty one.
        /// </summary>
        public List<string> Roles { get; set; }
    }
}
