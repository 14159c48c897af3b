/*
 * Apply rule targeting a location through an int key and a reference, plus a location type code.
 */
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    public class PromotionApplyLocation : PromotionApply
    {
        public int LocationId { get; set; }

        public virtual Location Location { get; set; }

        public string LocationTypeCode { get; set; }

    }
}
