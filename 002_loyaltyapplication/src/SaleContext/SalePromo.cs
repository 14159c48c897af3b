using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.PromotionContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.SaleContext
{
    public class SalePromo : EntityAutoInc
    {
        public virtual ICollection<SaleDetail> Details { get; set; }
        public int PromotionId { get; set; }
        public virtual Promotion Promotion { get; set; }
    }
}
