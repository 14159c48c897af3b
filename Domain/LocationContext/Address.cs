/*
 * Holds a street-level address with an auto-incremented key, tied through the required LocationId
 * to one Location, plus OtherCity as a free-text field.
 */
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.LocationContext
{
    public class Address : EntityAutoInc
    {
        public string Street { get; set; }
        public string StreetNumber { get; set; }
        public string Floor { get; set; }
        public string Apartment { get; set; }
        public string Neighborhood { get; set; }
        public string ZipCode { get; set; }
        public string OtherCity { get; set; }
        public int LocationId { get; set; }

        public virtual Location Location { get; set; }
    }
}
