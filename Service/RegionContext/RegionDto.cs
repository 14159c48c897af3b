using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.RegionContext
{
    /// <summary>
    /// Data of a region with its locations and responsibles
    /// </summary>
    public class RegionDto : RegionBaseDto
    {
        /// <summary>
        /// Both lists start null until set.
        /// </summary>
        public List<RegionLocationDto> Locations { get; set; }
        public List<RegionResponsibleDto> Responsibles { get; set; }
    }
}
