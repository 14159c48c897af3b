using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext
{
    public class ExchangeOptionCustomer : ExchangeOption
    {
        public DateTimeOffset? Active { get; set; }
        public DateTimeOffset? Disabled { get; set; }
        public int Points { get; set; }
        
        public virtual ICollection<CustomerExchange> CustomerExchanges { get; set; }
    }
}
