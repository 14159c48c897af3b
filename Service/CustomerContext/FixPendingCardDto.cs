/*
 * Repeats most card fields of CardDto and adds the previous UidCode and UidSerie, so a caller can
 * carry the old and new values together; it does not inherit CardDto and has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Data of a pending affiliate card whose identity document is corrected
    /// </summary>
    public class FixPendingCardDto
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Holder { get; set; }
        public string VerifyCode { get; set; }
        public DateTime ValidSince { get; set; }
        public DateTime? ValidTo { get; set; }
        public DateTimeOffset ActivatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        public DateTimeOffset? ExchangeActivated { get; set; }
        public Guid BranchOfficeId { get; set; }
        public string BranchOfficeCode { get; set; }
        public string SecurityCode { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        /// <summary>
        /// OldUidCode and OldUidSerie hold the values that UidCode and UidSerie replace.
        /// </summary>
        public string OldUidCode { get; set; }
        public string OldUidSerie { get; set; }
    }
}
