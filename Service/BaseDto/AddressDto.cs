/*
 * Carries an address between layers: street details plus a location, given both as LocationId and
 * as an optional nested LocationDto.
 */
namespace VallaLio.Solution.SmartLoyalty.Service.BaseDto
{
    /// <summary>
    /// Data of an address
    /// </summary>
    public class AddressDto
    {
        public int Id { get; set; }
        public string Street { get; set; }
        public string StreetNumber { get; set; }
        public string Floor { get; set; }
        public string Apartment { get; set; }
        public string Neighborhood { get; set; }
        public string ZipCode { get; set; }
        public int LocationId { get; set; }
        public LocationDto Location { get; set; }
    }
}
