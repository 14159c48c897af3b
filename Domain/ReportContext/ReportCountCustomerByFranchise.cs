/*
 * Counts the customers registered by every branch office, listed with its franchise group, within
 * an optional FormDate range from {0} inclusive to {1} exclusive.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    internal class ReportCountCustomerByFranchise 
    {
        public static string Sql
        {
            get
            {
                // Customers are filtered inside the derived table before the LEFT JOIN, so every
                // branch is kept, and a branch with no customers in range gets a CountCustomers of
                // 0 from COUNT(Cust.Id). The group code column is aliased FranchiseCode to match
                // the property.
                return "SELECT FranchiseGroup.Id AS FranchiseGroupId, FranchiseGroup.Name AS FranchiseGroupName, FranchiseGroup.Code AS FranchiseCode, BranchOffice.Id AS BranchOfficeId, BranchOffice.Name AS BranchOfficeName, BranchOffice.Code AS BranchOfficeCode, COUNT(Cust.Id) AS CountCustomers FROM BranchOffice  INNER JOIN FranchiseGroup ON FranchiseGroup.Id = BranchOffice.FranchiseGroupId LEFT JOIN (SELECT Customer.* FROM Customer WHERE ({0} IS NULL OR (Customer.FormDate >= {0})) AND ({1} IS NULL OR (Customer.FormDate < {1}))) Cust ON BranchOffice.Id = Cust.RegisterById GROUP BY FranchiseGroup.Id, FranchiseGroup.Name, FranchiseGroup.Code, BranchOffice.Id, BranchOffice.Name, BranchOffice.Code;";
            }
        }

        public Guid FranchiseGroupId { get; set; }
        public string FranchiseGroupName { get; set; }
        public string FranchiseCode { get; set; }
        public Guid BranchOfficeId { get; set; }
        public string BranchOfficeName { get; set; }
        public string BranchOfficeCode { get; set; }
        public int CountCustomers { get; set; }
    }
}
