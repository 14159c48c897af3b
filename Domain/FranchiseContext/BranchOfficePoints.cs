/*
 * Points balance row for a branch office; to the inherited Points it adds a FranchisePointsLogId
 * and a LastLog of type BranchOfficePointsLog.
 */
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.PointsContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class BranchOfficePoints : PointsBase
    {
        public int FranchisePointsLogId { get; set; }
        public virtual BranchOfficePointsLog LastLog { get; set; }
    }
}
