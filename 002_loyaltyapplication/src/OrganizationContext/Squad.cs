using System;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.SaleContext
{
    public class Squad : EntityGuid
    {
        public DateTimeOffset StartDate { get; set; }
        public Guid PosId { get; set; }
        public int BranchOfficeId { get; set; }
        public virtual BranchOffice BranchOffice { get; set; }
    }
}
