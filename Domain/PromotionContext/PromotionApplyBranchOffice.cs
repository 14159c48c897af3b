/*
 * Apply rule whose target is a branch office, held both as a Guid key and a reference.
 */
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    public class PromotionApplyBranchOffice : PromotionApply
    {
        public Guid BranchOfficeId { get; set; }

        public virtual BranchOffice BranchOffice { get; set; }
    }
}
