/*
 * Records one exchange, made at ExchangeDate, against an ExchangeOptionCustomer, optionally tied
 * to a customer card.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    public class CustomerExchange : EntityAutoInc
    {
        public DateTimeOffset ExchangeDate { get; set; }
        /// <summary>
        /// Nullable, so an exchange can be stored with no card id set.
        /// </summary>
        public int? CustomerCardId { get; set; }
        public virtual CustomerCard Card { get; set; }
        public int ExchangeOptionCustomerId { get; set; }
        public virtual ExchangeOptionCustomer Exchange { get; set; }
    }
}
