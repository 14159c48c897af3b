/*
 * Holds a card number, customer identifier strings and a points count, together with related sales
 * and a customer card.
 */
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.SaleContext;
using System.Collections.Generic;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext
{
    public class CustomerPendingAffiliate : EntityAutoInc
    {
        public string CardNumber { get; set; }
        public string CustomerUidCode { get; set; }
        public string CustomerUidSerie { get; set; }
        public int Points { get; set; }
        public virtual ICollection<Sale> Sales { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no card at all.
        /// </summary>
        public int? CardId { get; set; }
        public virtual CustomerCard Card { get; set; }
    }
}
