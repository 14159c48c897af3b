/*
 * Phone entry tied to one person through PersonId, inheriting its other fields from Phone.
 */
using System;

using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.PersonContext
{
    public class PersonPhone : Phone
    {
        public Guid PersonId { get; set; }
    }
}
