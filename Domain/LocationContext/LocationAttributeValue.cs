/*
 * Attribute value bound to one location through its integer key.
 */
using VallaLio.Solution.SmartLoyalty.Domain.AttributeValueContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.LocationContext
{
    public  class LocationAttributeValue : AttributeValue
    {
        public int LocationId { get; set; }
    }
}
