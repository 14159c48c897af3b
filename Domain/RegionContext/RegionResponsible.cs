/*
 * Links a region to a group staff member, identified by Guid, as one of the region's responsibles.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.RegionContext
{
    public class RegionResponsible : EntityAutoInc
    {
        public int RegionId { get; set; }
        public Guid GroupStaffId { get; set; }
        public virtual GroupStaff GroupStaff { get; set; }
    }
}
