/*
 * Franchise-side counterpart of the customer option, with the same Points, Active and Disabled
 * fields, but it collects FranchiseExchange records instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext
{
    public class ExchangeOptionFranchise : ExchangeOption
    {
        public DateTimeOffset? Active { get; set; }
        /// <summary>
        /// Nullable like Active, and nothing here ties the two dates together.
        /// </summary>
        public DateTimeOffset? Disabled { get; set; }
        public int Points { get; set; }
        public virtual ICollection<FranchiseExchange> FranchiseExchanges { get; set; }
    }
}
