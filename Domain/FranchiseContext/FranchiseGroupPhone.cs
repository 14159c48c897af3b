/*
 * Extends the phone type with a Guid linking it to a franchise group.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class FranchiseGroupPhone : PhoneContext.Phone
    {
        public Guid FranchiseGroupId { get; set; }

        public FranchiseGroupPhone() { }
    }
}
