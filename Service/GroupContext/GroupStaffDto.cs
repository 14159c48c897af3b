/*
 * Holds a group staff member with a role code, login user id, lifecycle dates, person data and
 * customer card number; GroupStaffSaveDto extends it with a list of roles, and it has no logic.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.GroupContext
{
    /// <summary>
    /// Data of a group (head office) staff member
    /// </summary>
    public class GroupStaffDto
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string StaffRoleCode { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        /// <summary>
        /// Refers to another GroupStaffDto, so records can chain from one member to another.
        /// </summary>
        public GroupStaffDto DependOf { get; set; }
        public StaffDto Staff { get; set; }
        public bool IsCustomer { get; set; }
        public string CustomerCardNumber { get; set; }
    }
}
