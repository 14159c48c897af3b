/*
 * Links a region to a location by their ids. A region collects these through its Locations
 * collection.
 */
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.RegionContext
{
    public class RegionLocation : EntityAutoInc
    {
        public int RegionId { get; set; }
        public virtual Region Region { get; set; }
        public int LocationId { get; set; }
        public virtual Location Location { get; set; }
    }
}
