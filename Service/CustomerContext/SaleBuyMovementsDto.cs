/*
 * Describes one sale or exchange movement with its points, type code, branch office and franchise
 * group names, address and item list; it has no logic.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A sale or an exchange of a customer
    /// </summary>
    public class SaleBuyMovementsDto
    {
        public DateTimeOffset Date { get; set; }
        public int Points { get; set; }
        public string MovementTypeCode { get; set; }
        public string BranchOfficeName { get; set; }
        public string BranchOfficeCode { get; set; }
        public string FranchiseGroupName { get; set; }
        public AddressDto Address { get; set; }
        public bool Invalidated { get; set; }
        /// <summary>
        /// Null until assigned, so a caller should check it before iterating.
        /// </summary>
        public List<SaleBuyMovementsItemDto> Detail { get; set; }
        /// <summary>
        /// Sale and exchange operation codes are kept in separate fields.
        /// </summary>
        public string SaleOperationCode { get; set; }
        public string ExchangeOperationCode { get; set; }
    }
}
