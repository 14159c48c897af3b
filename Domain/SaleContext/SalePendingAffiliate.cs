/*
 * Holds a points amount for a sale, tied to a pending card affiliation, together with the card
 * number, the customer identifiers and an optional invalidation date.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    public class SalePendingAffiliate : Entity<int>
    {
        public int CardPendingAffiliateId { get; set; }
        public virtual CardPendingAffiliate CardPendingAffiliate { get; set; }

        public string CardNumber { get; set; }
        public string CustomerUidCode { get; set; }
        public string CustomerUidSerie { get; set; }
        public int Points { get; set; }

        /// <summary>
        /// The foreign key is the entity's own Id, so each row shares its key with its Sale, one to
        /// one.
        /// </summary>
        [ForeignKey("Id")]
        public virtual Sale Sale { get; set; }
        public DateTimeOffset? InvalidatedDate { get; set; }
    }
}
