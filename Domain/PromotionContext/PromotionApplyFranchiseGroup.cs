/*
 * Apply rule whose target is a franchise group, held both as a Guid key and a reference.
 */
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    public class PromotionApplyFranchiseGroup : PromotionApply
    {
        public Guid FranchiseGroupId { get; set; }

        public virtual FranchiseGroup FranchiseGroup { get; set; }

    }
}
