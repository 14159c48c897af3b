/*
 * Counts the customers registered by each branch office, optionally for one franchise group ({0})
 * and a FormDate range from {1} inclusive to {2} exclusive. A NULL value skips its condition.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    internal class ReportCountCustomerByBranchOffice
    {
         public static string Sql
        {
            get
            {
                // The inner joins leave out branches without matching customers. The bracketed
                // [Count] column feeds the Count property.
                return "SELECT BranchOfficeId = BranchOffice.Id, BranchOfficeCode = BranchOffice.Code, BranchOfficeName = BranchOffice.Name, [Count] = COUNT(*) FROM FranchiseGroup INNER JOIN BranchOffice ON (FranchiseGroup.Id = BranchOffice.FranchiseGroupId) INNER JOIN Customer ON (Customer.RegisterById = BranchOffice.Id) WHERE ({0} IS NULL OR FranchiseGroup.Id = {0}) AND ({1} IS NULL OR (Customer.FormDate >= {1})) AND ({2} IS NULL OR (Customer.FormDate < {2})) GROUP BY BranchOffice.Id, BranchOffice.Code, BranchOffice.Name;";
            }
        }

       public Guid BranchOfficeId { get; set; }
       public string BranchOfficeCode { get; set; }
       public string BranchOfficeName { get; set; }
       public int Count { get; set; }
    }
}
