/*
 * Counts the customers registered by each branch office with a form date on or before {0}. The
 * inner join leaves out branches that registered none.
 */
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.Query
{
    internal class Query003
    {
        public static string Sql
        {
            get
            {
                return "SELECT BranchOffice.Id AS BranchOfficeId, COUNT(*) AS CountCustomers FROM BranchOffice INNER JOIN Customer ON (BranchOffice.Id = Customer.RegisterById) WHERE (Customer.FormDate <= {0}) GROUP BY BranchOffice.Id;";
            }
        }

        public Guid BranchOfficeId { get; set; }

        public int CountCustomers { get; set; }
    }
}
