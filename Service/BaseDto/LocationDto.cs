/*
 * Holds a location's data with no logic of its own; a location may refer to a parent location, so
 * locations can nest.
 */
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.BaseDto
{
    /// <summary>
    /// Data of a location (city, state, country)
    /// </summary>
    public class LocationDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocationTypeCode { get; set; }
        /// <summary>
        /// Nothing keeps this id and ParentLocation in step; either may be set alone.
        /// </summary>
        public int? ParentLocationId { get; set; }
        public LocationDto ParentLocation { get; set; }
        public PoiDto Poi { get; set; }
        public List<AttributeValueDto> Attributes { get; set; }
    }
}
