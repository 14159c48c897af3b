/*
 * Abstract base holding a single integer Points value for points rows.
 */
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.PointsContext
{
    public abstract class PointsBase : EntityAutoInc
    {
        public int Points { get; set; }
    }
}
