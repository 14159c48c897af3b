/*
 * Totals the points spent on valid exchanges per franchise group and branch office over an
 * inclusive date range, optionally limited to one franchise group by {2}.
 */
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.Query
{
    internal class Query005
    {
        public static string Sql
        {
            get
            {
                // ABS makes each logged value positive before summing, so log entries of -50 and
                // -30 give a TotalPoints of 80. Exchanges whose InvalidatedPointsLogId is set are
                // left out.
                return "SELECT FranchiseGroup.Id as FranchiseGroupId, FranchiseGroup.Name as FranchiseGroupName, BranchOffice.Id as BranchOfficeId, BranchOffice.Name as BranchOfficeName, SUM(ABS(CustomerPointsLog.Points)) AS TotalPoints FROM Exchange INNER JOIN BranchOffice ON (BranchOffice.Id = Exchange.BranchOfficeId) INNER JOIN FranchiseGroup ON (FranchiseGroup.Id = BranchOffice.FranchiseGroupId) INNER JOIN CustomerPointsLog ON (CustomerPointsLog.Id = Exchange.PointsLogId) WHERE (Exchange.ExchangeDate >= {0}) AND (Exchange.ExchangeDate <= {1}) AND (({2} IS NULL) OR (BranchOffice.FranchiseGroupId = {2})) AND Exchange.InvalidatedPointsLogId IS NULL GROUP BY FranchiseGroup.Id, FranchiseGroup.Name, BranchOffice.Id, BranchOffice.Name;";
            }
        }

        public Guid FranchiseGroupId { get; set; }

        public string FranchiseGroupName { get; set; }

        public Guid BranchOfficeId { get; set; }

        public string BranchOfficeName { get; set; }

        public int TotalPoints { get; set; }
    }
}
