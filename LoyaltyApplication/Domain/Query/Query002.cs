/*
 * Counts exchange options redeemed per franchise group, branch office and option within a date
 * range, skipping exchanges that have an invalidated points log. Sql gives the statement, and the
 * properties mirror its column aliases.
 */
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.Query
{
    internal class Query002
    {
        public static string Sql
        {
            get
            {
                // Both date bounds are inclusive, and a null {2} keeps every franchise group.
                // COUNT(*) counts rows of the exchange-to-option join, so an exchange linked to
                // two options adds one to each option.
                return "SELECT FranchiseGroup.Id AS FranchiseGroupId, BranchOffice.Id AS BranchOfficeId, ExchangeOption.Id AS ExchangeOptionId, ExchangeOption.Name AS ExchangeOptionName, COUNT(*) AS CountExchanges FROM Exchange INNER JOIN BranchOffice ON (BranchOffice.Id = Exchange.BranchOfficeId) INNER JOIN FranchiseGroup ON (BranchOffice.FranchiseGroupId = FranchiseGroup.Id) INNER JOIN ExchangeExchangeOption ON (Exchange.Id = ExchangeExchangeOption.ExchangeId) INNER JOIN ExchangeOption ON (ExchangeExchangeOption.ExchangeOptionId = ExchangeOption.Id) WHERE (Exchange.ExchangeDate >= {0}) AND (Exchange.ExchangeDate <= {1}) AND (({2} IS NULL) OR (FranchiseGroup.Id = {2})) AND Exchange.InvalidatedPointsLogId IS NULL GROUP BY FranchiseGroup.Id, BranchOffice.Id, ExchangeOption.Id, ExchangeOption.Name ORDER BY FranchiseGroup.Id, BranchOffice.Id, ExchangeOption.Id; ";
            }
        }

        public Guid FranchiseGroupId { get; set; }

        public Guid BranchOfficeId { get; set; }

        public int ExchangeOptionId { get; set; }

        public string ExchangeOptionName { get; set; }

        public int CountExchanges { get; set; }
    }
}
