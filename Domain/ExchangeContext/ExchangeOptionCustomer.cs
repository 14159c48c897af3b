/*
 * Customer-facing exchange option that adds a Points value, nullable Active and Disabled
 * timestamps, and the CustomerExchange records made against it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext
{
    public class ExchangeOptionCustomer : ExchangeOption
    {
        /// <summary>
        /// Both dates are nullable, and nothing in this type checks how they relate to each other.
        /// </summary>
        public DateTimeOffset? Active { get; set; }
        public DateTimeOffset? Disabled { get; set; }
        public int Points { get; set; }
        
        public virtual ICollection<CustomerExchange> CustomerExchanges { get; set; }
    }
}
