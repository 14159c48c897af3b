/*
 * Holds a branch office's data: code and name, the owning franchise group as both id and
 * navigation, creation and lifecycle dates, a deactivation note, an optional address and marketing
 * division, phones and points movements.
 */
using System;
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    /// <summary>
    /// Represents a branch office of a franchise group.
    /// </summary>
    public class BranchOffice : EntityGuid
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid FranchiseGroupId { get; set; }
        public virtual FranchiseGroup FranchiseGroup { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        /// <summary>
        /// Both lifecycle dates are nullable, so a branch office can exist with neither an
        /// activation nor a deactivation date.
        /// </summary>
        public DateTimeOffset? ActivatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        /// <summary>
        /// The address and the marketing division are optional through nullable ids.
        /// </summary>
        public int? AddressId { get; set; }
        public virtual Address Address { get; set; }
        public int? GroupMarketingDivisionId { get; set; }
        public virtual GroupMarketingDivision MarketingDivision { get; set; }
        public virtual ICollection<BranchOfficePhone> Phones { get; set; }
        public virtual ICollection<BranchOfficePointsLog> PointsLog { get; set; }
    }
}
