/*
 * Holds a person's identity, contact and address data; it has no logic, so callers fill and read
 * every property directly.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.BaseDto
{
    /// <summary>
    /// Data of a person
    /// </summary>
    public class PersonDto
    {
        public Guid Id { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Not nullable: an unset birth date reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public string GenderCode { get; set; }
        public AddressDto Address { get; set; }
        public List<PhoneDto> Phones { get; set; }
    }
}
