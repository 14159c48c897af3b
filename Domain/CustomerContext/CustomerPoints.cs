/*
 * Points balance row for a customer; to the inherited Points it adds a CustomerPointsLogId and a
 * LastLog reference.
 */
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.PointsContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    public class CustomerPoints : PointsBase
    {
        public int CustomerPointsLogId { get; set; }
        public virtual CustomerPointsLog LastLog { get; set; }
    }
}
