/*
 * Maps a Person entity to the PersonDto used by the service layer. It copies the scalar fields and
 * converts the address and the phones through the location and phone adapters.
 */
using System.Linq;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Domain.PersonContext
{
    internal static class PersonAdapter
    {
        public static PersonDto AdaptPersonDto(this Person entity)
        {
            if (entity == null) return null;
            // Phones must not be null here, because Enumerable.Select throws on a null source.
            // Each phone is converted with AdaptToPhoneDto, and the results are collected into a
            // new list.
            return new PersonDto
            {
                Id = entity.Id,
                UidCode = entity.UidCode,
                UidSerie = entity.UidSerie,
                FirstName = entity.FirstName,
                LastName = entity.LastName,
                Email = entity.Email,
                BirthDate = entity.BirthDate,
                GenderCode = entity.GenderCode,
                Address = entity.Address.AdaptToAddressDto(),
                Phones = entity.Phones.Select(r => r.AdaptToPhoneDto()).ToList()
            };
        }
    }
}
