/*
 * Holds a franchise group with its code, name, creation date, a user id, address and phone list;
 * FranchiseGroupSaveDto extends it with an email, and it has no logic.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.FranchiseContext
{
    /// <summary>
    /// Data of a franchise group
    /// </summary>
    public class FranchiseGroupDto
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public Guid UserId { get; set; }
        public AddressDto Address { get; set; }
        public List<PhoneDto> Phones { get; set; }
    }
}
