using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.GroupContext
{
    /// <summary>
    /// Data to save a group staff member with the roles of its login
    /// </summary>
    public class GroupStaffSaveDto : GroupStaffDto
    {
        /// <summary>
        /// Not initialized, so Roles is null until a caller sets it.
        /// </summary>
        public List<string> Roles { get; set; }
    }
}
