/*
 * Records points granted under a concept to a pending affiliate, referenced by id, with its
 * processing and invalidation dates; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Points given to a pending affiliate card
    /// </summary>
    public class CardPendingAffiliatePointsDto
    {
        public int Id { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public int CardPendingAffiliateId { get; set; }
        public string Concept { get; set; }
        public int Points { get; set; }
        /// <summary>
        /// Nullable, so the entry need not point to a customer points log entry.
        /// </summary>
        public int? CustomerPointsLogId { get; set; }
        public DateTimeOffset? InvalidateDate { get; set; }
        public DateTimeOffset ProcessedDate { get; set; }
    }
}
