/*
 * Holds a card's number, holder, codes, validity and activation dates, along with flat copies of
 * branch office and franchise group fields and person contact fields; it has no logic, so those
 * copies hold whatever values were last assigned to them.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Data of a loyalty card, with its branch office, franchise group and pending affiliate
    /// </summary>
    public class CardDto
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Holder { get; set; }
        public string VerifyCode { get; set; }
        /// <summary>
        /// The validity bounds are DateTime, without an offset, unlike the DateTimeOffset
        /// activation dates below; only ValidTo may be null.
        /// </summary>
        public DateTime ValidSince { get; set; }
        public DateTime? ValidTo { get; set; }
        public DateTimeOffset ActivatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        /// <summary>
        /// A nullable date, not a flag.
        /// </summary>
        public DateTimeOffset? ExchangeActivated { get; set; }
        public Guid BranchOfficeId { get; set; }
        public string BranchOfficeCode { get; set; }
        public string BranchOfficeName { get; set; }
        public Guid? FranchiseGroupId { get; set; }
        public string FranchiseGroupCode { get; set; }
        public string FranchiseGroupName { get; set; }
        public string SecurityCode { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
