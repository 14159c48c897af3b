/*
 * Holds a franchise group: code, name, creation date, a user id, an optional address, phones and
 * its branch offices.
 */
using System;
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    /// <summary>
    /// Represents a franchise group, owner of branch offices.
    /// </summary>
    public class FranchiseGroup : EntityGuid
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public Guid UserId { get; set; }
        public int? AddressId { get; set; }
        public virtual Address Address { get; set; }
        public virtual ICollection<FranchiseGroupPhone> Phones { get; set; }
        /// <summary>
        /// This collection is the other side of BranchOffice.FranchiseGroupId.
        /// </summary>
        public virtual ICollection<BranchOffice> BranchOffices { get; set; }
    }
}
