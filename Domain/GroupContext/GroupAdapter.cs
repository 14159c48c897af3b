/*
 * Group staff are converted between entity and DTO by recursing through DependOf, so each linked
 * GroupStaff in the chain is converted in turn. An in-place update changes only role and
 * deactivation fields.
 */
using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;
using VallaLio.Solution.SmartLoyalty.Service.GroupContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.GroupContext
{
    internal static class GroupAdapter
    {
        public static GroupStaff AdaptToGroupStaff(this GroupStaffDto dto)
        {
            // DependOf is converted recursively and stops at the first null link; a staff member
            // that depends on one other with no further link yields two new GroupStaff objects.
            // Staff is rebuilt by the staff adapter.
            return dto == null
                ? null
                : new GroupStaff
                {
                    Id = dto.Id,
                    UserId = dto.UserId,
                    CreatedDate = dto.CreatedDate,
                    DeactivateNote = dto.DeactivateNote,
                    DeactivatedDate = dto.DeactivatedDate,
                    StaffRoleCode = dto.StaffRoleCode,
                    DependOf=dto.DependOf.AdaptToGroupStaff(),
                    Staff = dto.Staff.AdaptToStaff()
                };
        }

        public static GroupStaffDto AdaptToGroupStaffDto(this GroupStaff entity)
        {
            if (entity == null) return null;
            // CustomerCardNumber stays null unless the person has a customer with an active card,
            // in which case that card's Number is read. Staff and Staff.Person must be loaded,
            // since both are dereferenced directly.
            return new GroupStaffDto
            {
                Id = entity.Id,
                UserId = entity.UserId ?? System.Guid.Empty,
                CreatedDate = entity.CreatedDate,
                DeactivateNote = entity.DeactivateNote,
                DeactivatedDate = entity.DeactivatedDate,
                StaffRoleCode = entity.StaffRoleCode,
                DependOf = entity.DependOf.AdaptToGroupStaffDto(),
                Staff = entity.Staff.AdaptToStaffDto(),
                IsCustomer = entity.Staff.Person.Customer != null,
                CustomerCardNumber = entity.Staff.Person.Customer == null || entity.Staff.Person.Customer.ActiveCard == null ? null : entity.Staff.Person.Customer.ActiveCard.Card.Number
            };
        }

        /// <summary>
        /// Changes only the role code and deactivation fields on the existing entity. Id, UserId,
        /// DependOf and Staff are left untouched.
        /// </summary>
        public static void AdaptToGroupStaff(this GroupStaffDto dto, GroupStaff to)
        {
            if (dto == null || to == null) return;
            to.StaffRoleCode = dto.StaffRoleCode;
            to.DeactivatedDate = dto.DeactivatedDate;
            to.DeactivateNote = dto.DeactivateNote;
        }
    }
}
