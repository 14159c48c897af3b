/*
 * Holds a person's registration data, with the address spread over separate fields, and an
 * optional link to a CustomerDto; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Data of a person waiting to be affiliated as a customer
    /// </summary>
    public class CustomerPendingAffiliateDto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// A single string, unlike the typed attribute list on LocationDto.
        /// </summary>
        public string Attributes { get; set; }
        public DateTimeOffset ActivatedDate { get; set; }
        public string AddressApartment { get; set; }
        public string AddressFloor { get; set; }
        /// <summary>
        /// Not nullable, so an unset location reads as 0.
        /// </summary>
        public int AddressLocationId { get; set; }
        public string AddressNeighborhood { get; set; }
        public string AddressStreet { get; set; }
        public string AddressStreetNumber { get; set; }
        public string AddressZipCode { get; set; }
        public DateTime BirthDate { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string GenderCode { get; set; }
        public string LastName { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public string CryptoPassword { get; set; }
        /// <summary>
        /// Null by default; nothing here ties it to the fields above.
        /// </summary>
        public CustomerDto Customer { get; set; }
    }
}
