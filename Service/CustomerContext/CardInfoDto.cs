/*
 * Flattens a card together with its branch office, franchise group and customer into one record of
 * scalar fields, with no nested objects and no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Summary of a card with its branch office, franchise group and customer
    /// </summary>
    public class CardInfoDto
    {
        public string CardNumber { get; set; }
        public DateTimeOffset CardActivateDate { get; set; }
        public DateTimeOffset? CardDeactivateDate { get; set; }
        public Guid BranchOfficeId { get; set; }
        public string BranchOfficeName { get; set; }
        public string BranchOfficeCode { get; set; }
        public DateTimeOffset BranchOfficeCreatedDate { get; set; }
        /// <summary>
        /// Not nullable here, unlike CardDto.FranchiseGroupId, so a missing group reads as
        /// Guid.Empty.
        /// </summary>
        public Guid FranchiseGroupId { get; set; }
        public string FranchiseGroupName { get; set; }
        public string FranchiseGroupCode { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        /// <summary>
        /// A bool here, whereas CardDto.ExchangeActivated holds a nullable date.
        /// </summary>
        public bool ExchangeActivated { get; set; }
        /// <summary>
        /// Every customer field is nullable or a reference type, so the record can hold a card with
        /// no customer data.
        /// </summary>
        public DateTimeOffset? CustomerActivateDate { get; set; }
        public DateTime? CustomerBirthDate { get; set; }
        public DateTimeOffset? CustomerDeactivateDate { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerGenderCode { get; set; }
        public DateTimeOffset? CustomerFormDate { get; set; }
    }
}
