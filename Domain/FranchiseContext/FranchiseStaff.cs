/*
 * Links one staff member to one franchise group, with a role code, an optional user id and a
 * creation timestamp. DeactivatedDate is nullable, and DeactivateNote sits beside it, so a link
 * can exist with no deactivation recorded.
 */
using System;

using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class FranchiseStaff : EntityGuid
    {
        public Nullable<DateTimeOffset> DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }

        public Guid StaffId { get; set; }
        public virtual Staff Staff { get; set; }

        public Guid FranchiseGroupId { get; set; }
        public virtual FranchiseGroup FranchiseGroup { get; set; }

        public string StaffRoleCode { get; set; }
        /// <summary>
        /// Nullable, so a staff link can be stored with no user attached.
        /// </summary>
        public Guid? UserId { get; set; }

        public DateTimeOffset CreatedDate { get; set; }
    }
}
