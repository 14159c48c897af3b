/*
 * Lists, per franchise group and branch office, the earliest date of sales recorded as pending
 * affiliation that still have no customer attached. The result can be limited to one franchise
 * group. Sql holds the statement, and the properties share the names of its column aliases.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query001
    {
        public static string Sql
        {
            get
            {
                // The inner query groups by customer code, series and branch before taking
                // MIN(SaleDate), so one branch can yield several rows, one per pending customer
                // identifier. A null {0} keeps every franchise group.
                return "SELECT FranchiseGroup.Id AS FranchiseGroupId, FranchiseGroup.Name AS FranchiseGroupName, FranchiseGroup.Code AS FranchiseGroupCode, BranchOffice.Id AS BranchOfficeId, BranchOffice.Name as BranchOfficeName, BranchOffice.Code as BranchOfficeCode, SalePending.PendingDate AS PendingDate FROM (SELECT SalePendingAffiliate.CustomerUidCode, SalePendingAffiliate.CustomerUidSerie, Sale.BranchOfficeId, MIN(Sale.SaleDate) AS PendingDate FROM SalePendingAffiliate INNER JOIN Sale ON (SalePendingAffiliate.Id = Sale.Id) WHERE Sale.CustomerId IS NULL GROUP BY SalePendingAffiliate.CustomerUidCode, SalePendingAffiliate.CustomerUidSerie, Sale.BranchOfficeId) SalePending INNER JOIN BranchOffice ON (BranchOffice.Id = SalePending.BranchOfficeId) INNER JOIN FranchiseGroup ON (BranchOffice.FranchiseGroupId = FranchiseGroup.Id) WHERE (({0} IS NULL) OR (FranchiseGroup.Id = {0})) ORDER BY FranchiseGroup.Id, BranchOffice.Id, SalePending.PendingDate; ";
            }
        }

        public Guid FranchiseGroupId { get; set; }

        public string FranchiseGroupName { get; set; }

        public string FranchiseGroupCode { get; set; }

        public Guid BranchOfficeId { get; set; }

        public string BranchOfficeName { get; set; }

        public string BranchOfficeCode { get; set; }

        public DateTimeOffset PendingDate { get; set; }
    }
}
