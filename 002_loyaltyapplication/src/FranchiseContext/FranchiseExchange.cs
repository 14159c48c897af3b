using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext
{
    public class FranchiseExchange : EntityAutoInc
    {
        public int FranchiseId { get; set; }
        public virtual Franchise Franchise { get; set; }
        public int ExchangeOptionFranchiseId { get; set; }
        public virtual ExchangeOptionFranchise Exchange { get; set; }
        public DateTimeOffset ExchangeDate { get; set; }
    }
}
