/*
 * Returns the Id and FormDate of customers whose FormDate lies between {0} and {1} inclusive. A
 * NULL bound leaves that side open.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query008
    {

        public static string Sql
        {
            get
            {
                return "SELECT Customer.Id, Customer.FormDate FROM Customer WHERE ({0} IS NULL OR (Customer.FormDate >= {0})) AND ({1} IS NULL OR (Customer.FormDate <= {1}))";
            }
        }

        public Guid Id { get; set; }
        public DateTime FormDate { get; set; }
    }
}
