/*
 * Provides the SQL for a report of orphan sale details: lines that carry a point-of-sale article
 * reference but no ArticleId, and whose reference has no Admin.OrphanValid entry for their
 * franchise group. Rows are grouped by franchise group and by the reference cast to INT. Each row
 * gives the count of distinct sales, the summed amounts, and the first and last sale dates.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query039
    {//Busca los articulos huerfanos de las ventas que no estan en Admin.OrphanValid.

        public static string Sql
        {
            get
            {
                // PosArticleRef is cast to INT in the select, the filter, the grouping and the
                // ordering, so a non-numeric reference makes the cast, and with it the query,
                // raise an error. COUNT(DISTINCT) counts a sale once even when it has several
                // orphan lines for the same article.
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
