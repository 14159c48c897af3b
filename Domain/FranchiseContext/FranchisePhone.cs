/*
 * Extends Phone with the Guid of the franchise a number belongs to.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class FranchisePhone : Phone
    {
        public Guid FranchiseId { get; set; }
    }
}
