/*
 * Raw SQL with its row shape: for each calendar day after the date put in the {0} placeholder, the
 * sum of nonzero CustomerPointsLog points, read into LogDate and Points.
 */
using System;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.LoyaltyApplication.Domain.Common;
using VallaLio.Solution.LoyaltyApplication.Service.Common;

namespace VallaLio.Solution.LoyaltyApplication.Domain.Query
{
    internal class Query006
    {
        public static string Sql
        {
            get { return "SELECT LogDate, SUM(Points) as Points FROM (SELECT CAST(LogDate as Date) as LogDate, Points FROM CustomerPointsLog WHERE (Points <> 0) AND CAST(LogDate as Date) > {0}) Points GROUP BY LogDate"; }
        }

        public DateTime LogDate { get; set; }
        public int Points { get; set; }
    }

}
