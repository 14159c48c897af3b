using VallaLio.Solution.LoyaltyApplication.Domain.AttributeValueContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.LocationContext
{
    public  class LocationAttributeValue : AttributeValue
    {
        public int LocationId { get; set; }
    }
}
