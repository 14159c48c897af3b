/*
 * Records one scope entry of a promotion, referenced by id, with a Type string, an Include flag,
 * its own activation and validity dates, and four object properties for the target; it has no
 * logic.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Service.RegionContext;

namespace VallaLio.Solution.SmartLoyalty.Service.PromotionContext
{
    /// <summary>
    /// Where a promotion applies: a branch office, a franchise group, a location or a region
    /// </summary>
    public class PromotionApplyDto
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public bool Include { get; set; }
        public int PromotionId { get; set; }
        public DateTimeOffset ActivatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        public DateTimeOffset? ValidSinceDate { get; set; }
        public DateTimeOffset? ValidToDate { get; set; }
        /// <summary>
        /// The four targets are independent and null by default; nothing here ties them to Type or
        /// requires exactly one to be set.
        /// </summary>
        public BranchOfficeDto BranchOffice { get; set; }
        public FranchiseGroupDto FranchiseGroup { get; set; }
        public LocationDto Location { get; set; }
        public RegionDto Region { get; set; }
    }
}
