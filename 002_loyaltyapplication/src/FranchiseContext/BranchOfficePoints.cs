using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.PointsContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext
{
    public class BranchOfficePoints : PointsBase
    {
        public int FranchisePointsLogId { get; set; }
        public virtual BranchOfficePointsLog LastLog { get; set; }
    }
}
