/*
 * Counts the customers registered by each activated branch office, together with its franchise
 * group details, optionally limited to a FormDate range.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query007
    {
        public static string Sql
        {
            get
            {
                // The date conditions sit in the LEFT JOIN's ON clause rather than in WHERE, so a
                // branch with no customers in range still appears and COUNT(Customer.Id) gives 0.
                // A NULL {0} or {1} leaves that end of the range open. The WHERE on ActivatedDate
                // drops inactive branches and any group without branches.
                return "SELECT COUNT(Customer.Id) AS QuantityCustomer, FranchiseGroup.Id AS FranchiseGroupId, FranchiseGroup.Name AS FranchiseGroupName, FranchiseGroup.Code AS FranchiseGroupCode, BranchOffice.Id AS BranchOfficeId, BranchOffice.Name AS BranchOfficeName, BranchOffice.Code AS BranchOfficeCode, BranchOffice.ActivatedDate AS BranchOfficeActivatedDate FROM FranchiseGroup LEFT JOIN BranchOffice on BranchOffice.FranchiseGroupId = FranchiseGroup.Id LEFT JOIN Customer on Customer.RegisterById = BranchOffice.Id AND ({0} IS NULL OR (Customer.FormDate >= {0})) AND ({1} IS NULL OR (Customer.FormDate <= {1})) WHERE BranchOffice.ActivatedDate IS NOT NULL GROUP BY FranchiseGroup.Id, FranchiseGroup.Name, FranchiseGroup.Code, BranchOffice.Id, BranchOffice.Name, BranchOffice.Code, BranchOffice.ActivatedDate ORDER BY FranchiseGroup.Id";
            }
        }

        public int QuantityCustomer { get; set; }
        public Guid FranchiseGroupId { get; set; }
        public string FranchiseGroupName { get; set; }
        public string FranchiseGroupCode{ get; set; }
        public Guid BranchOfficeId { get; set; }
        public string BranchOfficeName { get; set; }
        public string BranchOfficeCode { get; set; }
        public DateTimeOffset BranchOfficeActivatedDate { get; set; }
    }

}
