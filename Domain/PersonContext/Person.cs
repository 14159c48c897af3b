/*
 * A person entity keyed by a Guid. It holds an identification pair (UidCode and UidSerie), contact
 * and birth data, an optional address referenced by AddressId, and navigations to its customer
 * record and its phones.
 */
using System;
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.PersonContext
{
    /// <summary>
    /// Represents a person: a customer, a staff member or both.
    /// </summary>
    public class Person : EntityGuid
    {
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime BirthDate { get; set; }
        public string GenderCode { get; set; }
        public int? AddressId { get; set; }
        public virtual Address Address { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual ICollection<PersonPhone> Phones { get; set; }

        public string FullName
        {
            // String concatenation treats a null name as empty, so a missing part still leaves the
            // separating space; for example, "Ana" with a null last name gives "Ana ".
            get { return FirstName + " " + LastName; }
        }
    }
}
