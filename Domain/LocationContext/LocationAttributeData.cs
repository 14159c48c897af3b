/*
 * Attribute code and value attached to a location, identified only by LocationId.
 */
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.AttributeDataContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.LocationContext
{
    public class LocationAttributeData : AttributeData
    {
        public int LocationId { get; set; }
    }
}
