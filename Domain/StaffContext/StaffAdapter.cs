/*
 * Maps Staff entities to StaffDto, nesting the person's DTO, and maps back. The reverse direction
 * keeps only the Id and leaves Person and GroupStaff unset.
 */
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Domain.StaffContext
{
    internal static class StaffAdapter
    {
        public static StaffDto AdaptToStaffDto(this Staff entity)
        {
            if (entity == null) return null;
            // AdaptPersonDto is an extension method that checks for null, so a null Person yields
            // a null Person DTO instead of an exception.
            return new StaffDto
            {
                Id = entity.Id,
                Person = entity.Person.AdaptPersonDto()
            };
        }

        public static Staff AdaptToStaff(this StaffDto dto)
        {
            if (dto == null) return null;
            return new Staff { Id = dto.Id };
        }
    }
}
