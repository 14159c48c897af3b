using System;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext
{
    public class CustomerExchange : EntityAutoInc
    {
        public DateTimeOffset ExchangeDate { get; set; }
        public int? CustomerCardId { get; set; }
        public virtual CustomerCard Card { get; set; }
        public int ExchangeOptionCustomerId { get; set; }
        public virtual ExchangeOptionCustomer Exchange { get; set; }
    }
}
