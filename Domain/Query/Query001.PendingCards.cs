/*
 * Lists, per franchise group and branch office, the customers whose card affiliations still lack a
 * customer card, each with the earliest card start date. The properties mirror the SQL column
 * aliases.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query001
    {

        public static string Sql
        {
            get
            {
                // The inner query keeps CardPendingAffiliate rows with a null CustomerCardId,
                // groups them by customer code, serie and branch, and takes MIN(Card.ValidSince)
                // as PendingDate. Two pending cards for one customer at one branch therefore give
                // a single row. Results are ordered by group, then branch, then date.
                return "SELECT FranchiseGroup.Id AS FranchiseGroupId, FranchiseGroup.Name AS FranchiseGroupName, FranchiseGroup.Code AS FranchiseGroupCode, BranchOffice.Id AS BranchOfficeId, BranchOffice.Name as BranchOfficeName, BranchOffice.Code as BranchOfficeCode, PendingData.PendingDate AS PendingDate FROM (SELECT CardPendingAffiliate.CustomerUidCode, CardPendingAffiliate.CustomerUidSerie, Card.BranchOfficeId, MIN(Card.ValidSince) AS PendingDate FROM CardPendingAffiliate INNER JOIN Card ON (Card.Id = CardPendingAffiliate.Id) WHERE CardPendingAffiliate.CustomerCardId IS NULL GROUP BY CardPendingAffiliate.CustomerUidCode, CardPendingAffiliate.CustomerUidSerie, Card.BranchOfficeId) PendingData INNER JOIN BranchOffice ON (BranchOffice.Id = PendingData.BranchOfficeId) INNER JOIN FranchiseGroup ON (BranchOffice.FranchiseGroupId = FranchiseGroup.Id) ORDER BY FranchiseGroup.Id, BranchOffice.Id, PendingData.PendingDate; ";

            }
        }

        public Guid FranchiseGroupId { get; set; }
        public string FranchiseGroupName { get; set; }
        public string FranchiseGroupCode { get; set; }
        public Guid BranchOfficeId { get; set; }
        public string BranchOfficeName { get; set; }
        public string BranchOfficeCode { get; set; }
        public DateTime PendingDate { get; set; }

    }
}
