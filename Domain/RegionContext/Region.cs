using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.RegionContext
{
    /// <summary>
    /// Represents a region: a set of locations with their responsibles.
    /// </summary>
    public class Region : EntityAutoInc
    {
        /// <summary>
        /// Unique ignoring case across regions. RegionService stores a new Guid text when none is
        /// given.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Must be loaded and non-null before AdaptToRegionDto, which enumerates both collections.
        /// </summary>
        public virtual ICollection<RegionLocation> Locations { get; set; }
        public virtual ICollection<RegionResponsible> Responsibles { get; set; }
    }
}
