/*
 * Phone entry belonging to one franchise group, referenced by the group's Guid key.
 */
using System;

using VallaLio.Seed.NLayer.Domain;

using VallaLio.Solution.LoyaltyApplication.Domain.PhoneContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext
{
    public class FranchiseGroupPhone : Phone
    {
        public Guid FranchiseGroupId { get; set; }
    }
}
