namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// The orphan articles: point-of-sale articles (SaleDetail.PosArticleRef, the franchise's article id) sold
    /// without a matching article, one row (OrphanDto) per franchise group and franchise article, leaving out
    /// those already settled in Admin.OrphanValid. No parameters.
    /// </summary>
    internal class Query039
    {

        public static string Sql
        {
            get
            {
                return "SELECT FranchiseGroup.Id AS FranchiseGroupId, FranchiseGroup.Name AS FranchiseGroupName, " +
                       "CAST(SaleDetail.PosArticleRef AS INT) AS FranchiseArticleId, " +
                       "COUNT(DISTINCT Sale.Id) AS SalesQuantity, SUM(SaleDetail.Amount) AS ArticlesQuantity, " +
                       "MIN(Sale.SaleDate) AS FirstSaleDate, MAX(Sale.SaleDate) AS LastSaleDate " +
                       "FROM SaleDetail " +
                       "INNER JOIN Sale ON (Sale.Id = SaleDetail.SaleId) " +
                       "INNER JOIN BranchOffice ON (BranchOffice.Id = Sale.BranchOfficeId) " +
                       "INNER JOIN FranchiseGroup ON (FranchiseGroup.Id = BranchOffice.FranchiseGroupId) " +
                       "WHERE (SaleDetail.ArticleId IS NULL) AND (SaleDetail.PosArticleRef IS NOT NULL) " +
                       "AND NOT EXISTS (SELECT 1 FROM [Admin].[OrphanValid] OrphanValid " +
                       "WHERE (OrphanValid.FranchiseGroupId = BranchOffice.FranchiseGroupId) " +
                       "AND (OrphanValid.FranchiseArticleId = CAST(SaleDetail.PosArticleRef AS INT))) " +
                       "GROUP BY FranchiseGroup.Id, FranchiseGroup.Name, CAST(SaleDetail.PosArticleRef AS INT) " +
                       "ORDER BY FranchiseGroup.Name, FranchiseGroup.Id, CAST(SaleDetail.PosArticleRef AS INT)";
            }
        }

    }

}
