/*
 * Plain row shape that pairs an integer Id with an integer Amount, both 0 until set. Unlike the
 * query classes, it holds no Sql of its own.
 */
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    internal class ForSumPoints
    {
        public int Id { get; set; }
        public int Amount { get; set; }
    }
}
