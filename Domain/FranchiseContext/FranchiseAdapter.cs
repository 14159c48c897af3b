/*
 * Extension methods translate branch offices, franchise staff, franchise groups and manual
 * exchange records between entities and DTOs. Nested addresses, phones and staff are handed to the
 * location, phone and staff adapters. A null argument gives back null, or no change for the
 * in-place update, so calls can be chained over optional navigation properties. Phone collections
 * are not null-guarded, because Select runs on them directly, so they must be loaded. Conversions
 * build new objects, except the staff update, which changes an existing entity and copies only
 * three fields.
 */
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;
using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using System.Linq;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    internal static class FranchiseAdapter
    {
        #region BranchOffice

        public static BranchOfficeDto AdaptToBranchOfficeDto(this BranchOffice entity)
        {
            if (entity == null) return null;
            // The address goes through LocationAdapter, which also converts its location and that
            // location's parent chain. Each phone becomes a PhoneDto, so entity.Phones must not be
            // null.
            return new BranchOfficeDto
            {
                Id = entity.Id,
                ActivatedDate = entity.ActivatedDate,
                Address = entity.Address.AdaptToAddressDto(),
                Code = entity.Code,
                CreatedDate = entity.CreatedDate,
                DeactivateNote = entity.DeactivateNote,
                DeactivatedDate = entity.DeactivatedDate,
                Description = entity.Description,
                FranchiseGroupId = entity.FranchiseGroupId,
                Name = entity.Name,
                Phones = entity.Phones.Select(r => r.AdaptToPhoneDto()).ToList()
            };
        }

        #endregion

        #region FranchiseStaff

        public static FranchiseStaffDto AdaptToFranchiseStaffDto(this FranchiseStaff entity)
        {
            if (entity == null) return null;

            // UserId is nullable on the entity but not on the DTO, so a missing user becomes
            // Guid.Empty. IsCustomer is true when the staff member's person has a linked customer.
            // Staff and Staff.Person must be loaded, since they are dereferenced without checks.
            return new FranchiseStaffDto
            {
                Id = entity.Id,
                CreatedDate = entity.CreatedDate,
                DeactivateNote = entity.DeactivateNote,
                DeactivatedDate = entity.DeactivatedDate,
                FranchiseGroupId = entity.FranchiseGroupId,
                UserId = entity.UserId ?? System.Guid.Empty,
                Staff = entity.Staff.AdaptToStaffDto(),
                StaffRoleCode = entity.StaffRoleCode,
                IsCustomer = entity.Staff.Person.Customer != null
            };
        }

        #endregion

        #region FranchiseGroup

        public static FranchiseGroupDto AdaptToFranchiseGroupDto(this FranchiseGroup entity)
        {
            if (entity == null) return null;

            // Mirrors the branch office mapping, but without description or activation and
            // deactivation dates. UserId is copied straight across here, not defaulted.
            return new FranchiseGroupDto
            {
                Id = entity.Id,
                Address = entity.Address.AdaptToAddressDto(),
                Code = entity.Code,
                Name = entity.Name,
                Phones = entity.Phones.Select(r => r.AdaptToPhoneDto()).ToList(),
                CreatedDate = entity.CreatedDate,
                UserId = entity.UserId
            };
        }

        #endregion

        #region AdaptTo

        /// <summary>
        /// Reverse of AdaptToBranchOfficeDto. The address is rebuilt through LocationAdapter, and
        /// each phone becomes a new BranchOfficePhone through AdaptTo&lt;BranchOfficePhone&gt;, so
        /// dto.Phones must be non-null.
        /// </summary>
        public static BranchOffice AdaptToBranchOffice(this BranchOfficeDto dto)
        {
            if (dto == null) return null;
            return new BranchOffice
            {
                      Id = dto.Id,
                      ActivatedDate = dto.ActivatedDate,
                      Code = dto.Code,
                      CreatedDate = dto.CreatedDate,
                      DeactivateNote = dto.DeactivateNote,
                      DeactivatedDate = dto.DeactivatedDate,
                      Description = dto.Description,
                      FranchiseGroupId = dto.FranchiseGroupId,
                      Name = dto.Name,
                      Address = dto.Address.AdaptToAddress(),
                      Phones = dto.Phones.Select(r => r.AdaptTo<BranchOfficePhone>()).ToList()
            };
        }

        public static ManualExchangeEnabled AdaptToManualExchangeEnabled(this ManualExchangeEnabledDto dto)
        {
            if (dto == null) return null;
            // Id is not copied here or in the reverse method, and the BranchOffice navigation is
            // left unset. The result keeps whatever Id a new ManualExchangeEnabled starts with.
            return new ManualExchangeEnabled
                {
                    BranchOfficeId = dto.BranchOfficeId,
                    CreatedDate = dto.CreatedDate,
                    CreatedUser = dto.CreatedUser,
                    DeactivatedDate = dto.DeactivatedDate,
                    DeactivatedUser = dto.DeactivatedUser,
                    ValidToDate = dto.ValidToDate

                };
        }

        public static ManualExchangeEnabledDto AdaptToManualExchangeEnabledDto(this ManualExchangeEnabled entity)
        {
            if (entity == null) return null;
            // Copies the same six fields as AdaptToManualExchangeEnabled, so a round trip through
            // both methods loses Id and BranchOffice.
            return new ManualExchangeEnabledDto
            {
                BranchOfficeId = entity.BranchOfficeId,
                CreatedDate = entity.CreatedDate,
                CreatedUser = entity.CreatedUser,
                DeactivatedDate = entity.DeactivatedDate,
                DeactivatedUser = entity.DeactivatedUser,
                ValidToDate = entity.ValidToDate

            };
        }

        #endregion
        #region AdaptTo FranchiseGroup

        public static FranchiseGroup AdaptToFranchiseGroup(this FranchiseGroupDto dto)
        {
            if (dto == null) return null;
            // Builds a new FranchiseGroup. Phones become FranchiseGroupPhone entities, and the
            // address, with its location chain, is converted by LocationAdapter.
            return new FranchiseGroup
                   {
                       Id = dto.Id,
                       Code = dto.Code,
                       CreatedDate = dto.CreatedDate,
                       Name = dto.Name,
                       Address = dto.Address.AdaptToAddress(),
                       Phones = dto.Phones.Select(r => r.AdaptTo<FranchiseGroupPhone>()).ToList(),
                       UserId = dto.UserId
                   };
        }

        #endregion

        #region AdaptToMigrateDto
        public static MigrateBranchOfficeDto AdaptToMigrateBranchOfficeDto(this BranchOffice entity)
        {
            if (entity == null) return null;
            // Slim projection of Id, Code, FranchiseGroupId and Name only. Address and phones are
            // never read, so they need not be loaded.
            return new MigrateBranchOfficeDto
            {
                Id = entity.Id,
               Code = entity.Code,
                FranchiseGroupId = entity.FranchiseGroupId,
                Name = entity.Name
            };
        }
        #endregion

        #region AdaptToFranchiseStaff

        /// <summary>
        /// Updates an existing entity in place, copying only the role code and the deactivation
        /// date and note. Id, UserId, group and Staff on the target stay as they were.
        /// </summary>
        public static void AdaptToFranchiseStaff(this FranchiseStaffDto dto, FranchiseStaff to)
        {
            if (dto == null || to == null) return;
            to.StaffRoleCode = dto.StaffRoleCode;
            to.DeactivatedDate = dto.DeactivatedDate;
            to.DeactivateNote = dto.DeactivateNote;
        }

        #endregion
    }
}
