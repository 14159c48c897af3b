/*
 * Links a staff member to a franchise group with a role code, login user id, lifecycle dates and a
 * customer flag; FranchiseStaffSaveDto extends it with a list of roles.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.FranchiseContext
{
    /// <summary>
    /// Data of a franchise staff member
    /// </summary>
    public class FranchiseStaffDto
    {
        public Guid Id { get; set; }
        public Guid FranchiseGroupId { get; set; }
        public Guid UserId { get; set; }
        public string StaffRoleCode { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        public bool IsCustomer { get; set; }
        /// <summary>
        /// The nested StaffDto carries the person's data.
        /// </summary>
        public StaffDto Staff { get; set; }
    }
}
