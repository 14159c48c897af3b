/*
 * Returns one row with the earliest and latest customer FormDate. When Customer has no FormDate
 * values, ISNULL substitutes a fixed literal date so both DateTime properties still get a value.
 */
using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class MinAndMaxDateCustomerForm
    {

        public static string Sql
        {
            get
            {
                return "SELECT ISNULL (MIN(Customer.FormDate), '20131127') AS MinDateOfCustomerForm, ISNULL(MAX(Customer.FormDate), '20131127') AS MaxDateOfCustomerForm FROM Customer";
            }
        }

        public DateTime MinDateOfCustomerForm { get; set; }
        public DateTime MaxDateOfCustomerForm { get; set; }
    }
}
