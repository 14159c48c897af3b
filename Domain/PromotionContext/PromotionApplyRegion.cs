/*
 * Apply rule targeting a region through an int key and a reference.
 */
using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    public class PromotionApplyRegion : PromotionApply
    {
        public int RegionId { get; set; }

        public virtual Region Region { get; set; }

    }
}
