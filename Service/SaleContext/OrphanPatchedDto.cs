using System;

namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// A franchise article matched to an article
    /// </summary>
    public class OrphanPatchedDto
    {
        public Guid FranchiseGroupId { get; set; }
        public int FranchiseArticleId { get; set; }
        /// <summary>
        /// Nullable int, the type of ArticleDto.Id.
        /// </summary>
        public int? SmartLoyaltyArticleId { get; set; }
    }
}
