/*
 * A plain carrier keyed by franchise group and franchise article id, with two counts and a date
 * range; OrphanPatchedDto carries the same key plus a nullable SmartLoyaltyArticleId.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// A sold point-of-sale article that matches no article
    /// </summary>
    public class OrphanDto
    {
        public Guid FranchiseGroupId { get; set; }
        public string FranchiseGroupName { get; set; }
        public int FranchiseArticleId { get; set; }
        public int SalesQuantity { get; set; }
        public int ArticlesQuantity { get; set; }
        public DateTimeOffset FirstSaleDate { get; set; }
        public DateTimeOffset LastSaleDate { get; set; }
    }
}
