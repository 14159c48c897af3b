using System;
using VallaLio.Solution.LoyaltyApplication.Domain.PhoneContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext
{
    public class FranchisePhone : Phone
    {
        public Guid FranchiseId { get; set; }
    }
}
