/*
 * Sums nonzero customer point changes per calendar day after {0}. Casting LogDate to Date drops
 * the time, so all entries from one day fall into one group.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query006
    {//Busca la cantidad de puntos x dia.

        public static string Sql
        {
            get
            {
                return "SELECT LogDate, SUM(Points) as Points FROM " +
                            "(SELECT CAST(LogDate as Date) as LogDate, Points FROM CustomerPointsLog WHERE (Points <> 0) AND CAST(LogDate as Date) > {0}) Points " +
                       "GROUP BY LogDate";
            }
        }

        public DateTime LogDate { get; set; }
        public int Points { get; set; }
    }

}
