/*
 * Holds a branch office with its code, name, owning franchise group id, lifecycle dates, address
 * and phone list; it has no logic.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.FranchiseContext
{
    /// <summary>
    /// Data of a branch office
    /// </summary>
    public class BranchOfficeDto
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid FranchiseGroupId { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        /// <summary>
        /// Among the dates only CreatedDate is non-nullable; the activation and deactivation dates
        /// may be null.
        /// </summary>
        public DateTimeOffset? ActivatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        public AddressDto Address { get; set; }
        public List<PhoneDto> Phones { get; set; }
    }
}
