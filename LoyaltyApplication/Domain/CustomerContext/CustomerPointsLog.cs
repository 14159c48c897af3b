/*
 * Ties a points log entry to the customer it belongs to, adding only the customer key and its
 * navigation property to the fields inherited from PointsLog.
 */
using VallaLio.Seed.Core.Shared;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.PointsContext;
using VallaLio.Solution.LoyaltyApplication.Domain.SaleContext;
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext
{
    public class CustomerPointsLog : PointsLog
    {
        public Guid CustomerId { get; set; }
        public virtual Customer Customer { get; set; }
    }

}
