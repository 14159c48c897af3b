/*
 * Counts customers per franchise group and branch office, by the branch that registered them,
 * within an optional form-date window. The properties mirror the statement's column aliases.
 */
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ReportContext
{
    internal class ReportCountCustomerByFranchise
    {
        public static string Sql
        {
            get
            {
                // Either bound may be null to leave that side open, so nulls for both count every
                // customer. Bounds that are given are inclusive.
                return "SELECT FranchiseGroup.Id as FranchiseGroupId, FranchiseGroup.Name as FranchiseGroupName, BranchOffice.Id as BranchOfficeId, BranchOffice.Name as BranchOfficeName, count(*) AS CountCustomers FROM FranchiseGroup INNER JOIN BranchOffice ON FranchiseGroup.Id = BranchOffice.FranchiseGroupId INNER JOIN Customer ON BranchOffice.Id = Customer.RegisterById WHERE ({0} IS NULL OR (Customer.FormDate >= {0})) AND ({1} IS NULL OR (Customer.FormDate <= {1})) GROUP BY FranchiseGroup.Id, FranchiseGroup.Name, BranchOffice.Id, BranchOffice.Name;";
            }
        }

        public Guid FranchiseGroupId { get; set; }

        public string FranchiseGroupName { get; set; }

        public Guid BranchOfficeId { get; set; }

        public string BranchOfficeName { get; set; }

        public int CountCustomers { get; set; }
    }
}
