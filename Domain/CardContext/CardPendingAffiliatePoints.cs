/*
 * Points entry with a required Concept, a ProcessedDate and an optional InvalidateDate, always
 * owned by one CardPendingAffiliate through a non-null id.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CardContext
{
    using System;
    using VallaLio.Seed.NLayer.Domain;
    using System.ComponentModel.DataAnnotations;

    public class CardPendingAffiliatePoints :Entity<Int32>
    {
        public Int32 Points { get; set; }
        [Required(ErrorMessage = "El [Concepto] es requerido.")]
        public String Concept { get; set; }
        public DateTimeOffset ProcessedDate { get; set; }
        
        public DateTimeOffset? InvalidateDate { get; set; }

        public Int32 CardPendingAffiliateId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.CardContext.CardPendingAffiliate CardPendingAffiliate { get; set; }

        /// <summary>
        /// Nullable, so an entry can exist without a linked CustomerPointsLog. When it is set, the
        /// id and the navigation property refer to the same log.
        /// </summary>
        public Int32? CustomerPointsLogId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.CustomerContext.CustomerPointsLog CustomerPointsLog { get; set; }
    }
}
