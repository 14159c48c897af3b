/*
 * Record with a StartDate, a PosId Guid and the BranchOffice it belongs to, by both id and
 * reference. It derives from EntityGuid instead of EntityAutoInc.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    public class Squad : EntityGuid
    {
        public DateTimeOffset StartDate { get; set; }
        public Guid PosId { get; set; }
        public int BranchOfficeId { get; set; }
        public virtual BranchOffice BranchOffice { get; set; }
    }
}
