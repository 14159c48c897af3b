/*
 * Totals the points logged for valid sales per franchise group and branch office over an inclusive
 * date range, optionally limited to one franchise group by {2}.
 */
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.Query
{
    internal class Query004
    {
        public static string Sql
        {
            get
            {
                // Only sales whose InvalidatedPointsLogId is null count, and each sale adds the
                // Points of the log row named by its PointsLogId. Branches with no matching sales
                // produce no row.
                return "SELECT FranchiseGroup.Id as FranchiseGroupId, FranchiseGroup.Name as FranchiseGroupName, BranchOffice.Id as BranchOfficeId, BranchOffice.Name as BranchOfficeName, SUM(CustomerPointsLog.Points) AS TotalPoints FROM Sale INNER JOIN BranchOffice ON (BranchOffice.Id = Sale.BranchOfficeId) INNER JOIN FranchiseGroup ON (FranchiseGroup.Id = BranchOffice.FranchiseGroupId) INNER JOIN CustomerPointsLog ON (CustomerPointsLog.Id = Sale.PointsLogId) WHERE (Sale.SaleDate >= {0}) AND (Sale.SaleDate <= {1}) AND (({2} IS NULL) OR (BranchOffice.FranchiseGroupId = {2})) AND Sale.InvalidatedPointsLogId IS NULL GROUP BY FranchiseGroup.Id, FranchiseGroup.Name, BranchOffice.Id, BranchOffice.Name;";
            }
        }

        public Guid FranchiseGroupId { get; set; }

        public string FranchiseGroupName { get; set; }

        public Guid BranchOfficeId { get; set; }

        public string BranchOfficeName { get; set; }

        public int TotalPoints { get; set; }
    }
}
