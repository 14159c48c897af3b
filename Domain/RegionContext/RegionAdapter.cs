/*
 * Converts regions, along with their location and responsible links, between entities and DTOs.
 * The DTO-to-entity methods copy keys and plain fields only. AdaptToRegionDto builds the nested
 * lists through AdaptToRegionLocationDto and AdaptToRegionResponsibleDto, then enriches them from
 * the entity graph by matching DTOs back to entities by Id or GroupStaffId. Every method returns
 * null for a null input.
 */
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using VallaLio.Solution.SmartLoyalty.Service.RegionContext;
using System.Linq;

namespace VallaLio.Solution.SmartLoyalty.Domain.RegionContext
{
    internal static class RegionAdapter
    {
        /// <summary>
        /// RegionId is not set on the new link, although AdaptToRegionLocationDto writes it on the
        /// way out.
        /// </summary>
        public static RegionLocation AdaptToRegionLocation(this RegionLocationDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new RegionLocation()
            {
                Id = dto.Id,
                LocationId = dto.LocationId,
            };
        }

        /// <summary>
        /// Takes only the base fields; Locations and Responsibles are not built from a
        /// RegionBaseDto.
        /// </summary>
        public static Region AdaptToRegion(this RegionBaseDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new Region()
            {
                Code = dto.Code,
                Description = dto.Description,
                Id = dto.Id,
                Name = dto.Name,
            };
        }

        public static RegionLocationDto AdaptToRegionLocationDto(this RegionLocation entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new RegionLocationDto()
            {
                Id = entity.Id,
                LocationId = entity.LocationId,
                RegionId = entity.RegionId,
            };
        }
        /// <summary>
        /// Locations and Responsibles must be non-null on the entity. Each location DTO is matched
        /// to entity links with the same Id in a nested scan, so n links cost n times n
        /// comparisons: three links take nine.
        /// </summary>
        public static RegionDto AdaptToRegionDto(this Region entity)
        {
            if (entity == null)
            {
                return null;
            }
            else
            {
                var dto = new RegionDto
                {
                    Id = entity.Id,
                    Code = entity.Code,
                    Description = entity.Description,
                    Name = entity.Name,
                    Locations = entity.Locations.Select(r => r.AdaptToRegionLocationDto()).ToList(),
                    Responsibles = entity.Responsibles.Select(r => r.AdaptToRegionResponsibleDto()).ToList(),
                };

                foreach (var dtoLocation in dto.Locations)
                {
                    foreach (var rl in entity.Locations)
                    {
                        if (dtoLocation.Id == rl.Id)
                        {
                            // When Location is loaded, its ParentLocation must be loaded too,
                            // since its Name becomes StateName. Links without a Location keep null
                            // names.
                            if (rl.Location != null)
                            {
                                dtoLocation.Name = rl.Location.Name;
                                dtoLocation.StateName = rl.Location.ParentLocation.Name;
                            }
                        }
                    }
                }

                // Sorts by state and then by name. Null names, which come from links whose
                // Location was absent, sort first under the default string comparer.
                dto.Locations = dto.Locations.OrderBy(r => r.StateName).ThenBy(r => r.Name).ToList();

                // GroupStaff was already set by AdaptToRegionResponsibleDto. This loop assigns it
                // again from every entity responsible with the same GroupStaffId, so with
                // duplicates the last match wins.
                foreach (var dtoResponsible in dto.Responsibles)
                {
                    foreach (var rr in entity.Responsibles)
                    {
                        if (dtoResponsible.GroupStaffId == rr.GroupStaffId)
                        {
                            dtoResponsible.GroupStaff = rr.GroupStaff.AdaptToGroupStaffDto();
                        }
                    }
                }

                return dto;
            }
        }

        public static RegionResponsible AdaptToRegionResponsible(this RegionResponsibleDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new RegionResponsible()
            {
                Id = dto.Id,
                GroupStaffId = dto.GroupStaffId,
                GroupStaff = dto.GroupStaff.AdaptToGroupStaff(),
            };
        }

        public static RegionResponsibleDto AdaptToRegionResponsibleDto(this RegionResponsible entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new RegionResponsibleDto()
            {
                Id = entity.Id,
                GroupStaffId = entity.GroupStaffId,
                GroupStaff = entity.GroupStaff.AdaptToGroupStaffDto(),
            };
        }

    }
}
