/*
 * Converts between Phone entities and PhoneDto. AdaptTo creates a phone of any Phone subtype
 * carrying the DTO's Id, then fills the remaining fields through AdaptToPhone. AdaptToPhone is
 * also used on its own to update an existing phone in place.
 */
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Domain.PhoneContext
{
    internal static class PhoneAdapter
    {
        public static PhoneDto AdaptToPhoneDto(this Phone entity)
        {
            if (entity == null) return null;
            return new PhoneDto
            {
                Id = entity.Id,
                CountryCode = entity.CountryCode,
                AreaCode = entity.AreaCode,
                Number = entity.Number,
                Name = entity.Name
            };
        }

        /// <summary>
        /// T needs a parameterless constructor. The DTO's Id is copied only when creating; an
        /// update through AdaptToPhone never changes the Id.
        /// </summary>
        public static T AdaptTo<T>(this PhoneDto dto) where T : Phone, new()
        {
            if (dto == null) return null;
            var phone = new T { Id = dto.Id };
            dto.AdaptToPhone(phone);
            return phone;
        }

        public static void AdaptToPhone(this PhoneDto dto, Phone to)
        {
            if (dto == null || to == null) return;
            to.CountryCode = dto.CountryCode;
            to.AreaCode = dto.AreaCode;
            to.Number = dto.Number;
            to.Name = dto.Name;
        }
    }
}
