using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext
{
    public class ExchangeOptionFranchise : ExchangeOption
    {
        public DateTimeOffset? Active { get; set; }
        public DateTimeOffset? Disabled { get; set; }
        public int Points { get; set; }
        public virtual ICollection<FranchiseExchange> FranchiseExchanges { get; set; }
    }
}
