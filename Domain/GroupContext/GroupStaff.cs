/*
 * Defines a group-level staff record with a Guid key that is also the key of its Staff. It carries
 * deactivation data, a role code, a link to a user, the branch offices it is tied to, and a
 * self-referencing DependOf/Dependents tree.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System;
using System.Collections.Generic;

using VallaLio.Seed.NLayer.Domain;

using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.GroupContext
{
    public class GroupStaff : EntityGuid
    {
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        /// <summary>
        /// ForeignKey on Id maps the Staff link through this entity's own key, so a GroupStaff must
        /// be created with the Id of its Staff.
        /// </summary>
        [ForeignKey("Id")]
        public virtual Staff Staff { get; set; }
        public string StaffRoleCode { get; set; }
        public virtual ICollection<BranchOffice> Accounts { get; set; }
        public Guid? DependOfId { get; set; }

        public virtual GroupStaff DependOf { get; set; }
        public virtual ICollection<GroupStaff> Dependents { get; set; }
        public Guid? UserId { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
    }
}
