/*
 * Maps locations, points of interest and addresses between entities and DTOs. Converting an
 * address pulls in its location, whose conversion walks up ParentLocation recursively and rebuilds
 * each attribute through AttributeValueAdapter. Null inputs produce null outputs, so a missing
 * parent, POI or location ends the recursion.
 */
using VallaLio.Solution.SmartLoyalty.Domain.AttributeValueContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using System.Linq;

namespace VallaLio.Solution.SmartLoyalty.Domain.LocationContext
{
    internal static class LocationAdapter
    {
        public static Location AdaptToLocation(this LocationDto dto)
        {
            if (dto == null) return null;
            // ParentLocation is converted recursively, so a chain of three locations yields three
            // new Location objects. ParentLocationId is copied separately and is not compared with
            // the converted parent. Attributes must be non-null and become LocationAttributeValue
            // entities.
            return new Location
            {
                Id = dto.Id,
                Name = dto.Name,
                Description = dto.Description,
                Code = dto.Code,
                Poi = dto.Poi.AdaptToPoi(),
                ParentLocationId = dto.ParentLocationId,
                Attributes = dto.Attributes.Select(r => r.AdaptTo<LocationAttributeValue>()).ToList(),
                LocationTypeCode = dto.LocationTypeCode,
                ParentLocation = dto.ParentLocation.AdaptToLocation()
            };
        }

        public static LocationDto AdaptToLocationDto(this Location entity)
        {
            if (entity == null) return null;
            // Same recursive walk in the entity-to-DTO direction. Attributes must be non-null, and
            // each keeps its Id through AdaptToAttributeValueDto.
            return new LocationDto
            {
                Id = entity.Id,
                Name = entity.Name,
                Description = entity.Description,
                Code = entity.Code,
                Poi = entity.Poi.AdaptToPoiDto(),
                ParentLocationId = entity.ParentLocationId,
                Attributes = entity.Attributes.Select(r => r.AdaptToAttributeValueDto()).ToList(),
                LocationTypeCode = entity.LocationTypeCode,
                ParentLocation = entity.ParentLocation.AdaptToLocationDto()
            };
        }

        public static Poi AdaptToPoi(this PoiDto dto)
        {
            if (dto == null) return null;
            // Copies the Lat/Lng point and the four bounding values one to one. No range or
            // ordering of North against South or East against West is checked.
            return new Poi
                    {
                      East =dto.East,
                       Id = dto.Id,
                       Lat =dto.Lat,
                       Lng = dto.Lng,
                        North= dto.North,
                        South= dto.South,
                       West =dto.West
                };
        }

        public static PoiDto AdaptToPoiDto(this Poi entity)
        {
            if (entity == null) return null;
            // Inverse of AdaptToPoi, copying the same seven fields.
            return new PoiDto
                   {
                       East = entity.East,
                       Id = entity.Id,
                       Lat = entity.Lat,
                       Lng = entity.Lng,
                       North = entity.North,
                       South = entity.South,
                       West = entity.West
                   };
        }

        public static AddressDto AdaptToAddressDto(this Address entity)
        {
            if (entity == null) return null;
            // The location is converted in full, with its parent chain and attributes, so an
            // address DTO carries that whole graph alongside LocationId.
            return new AddressDto
            {
                Id = entity.Id,
                Apartment = entity.Apartment,
                Floor = entity.Floor,
                LocationId = entity.LocationId,
                Neighborhood = entity.Neighborhood,
                Street = entity.Street,
                StreetNumber = entity.StreetNumber,
                ZipCode = entity.ZipCode,
                Location = entity.Location.AdaptToLocationDto()
            };
        }

        public static Address AdaptToAddress(this AddressDto dto)
        {
            if (dto == null) return null;
            // Creates a new Address with a newly built Location graph. LocationId and the
            // converted Location are both set from the DTO, independently of each other.
            return new Address
            {
                Id = dto.Id,
                Apartment = dto.Apartment,
                Floor = dto.Floor,
                LocationId = dto.LocationId,
                Neighborhood = dto.Neighborhood,
                Street = dto.Street,
                StreetNumber = dto.StreetNumber,
                ZipCode = dto.ZipCode,
                Location = dto.Location.AdaptToLocation()
            };
        }
    }
}
