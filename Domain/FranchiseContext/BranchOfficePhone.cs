/*
 * A phone entry tied to one branch office through BranchOfficeId.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class BranchOfficePhone : Phone
    {
        public Guid BranchOfficeId { get; set; }
    }
}
