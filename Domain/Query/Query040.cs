/*
 * Contains the SQL batch that resolves orphan sale details. Each detail without an ArticleId gets
 * the SmartLoyaltyArticleId that Admin.OrphanValid maps to its reference for the franchise group
 * of the sale's branch office. The trailing SELECT always returns 1, so the result does not tell
 * how many rows changed.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query040
    {//Asigna el articulo de Admin.OrphanValid a los detalles huerfanos y devuelve 1.

        public static string Sql
        {
            get
            {
                // The EXISTS filter repeats the subquery's joins and also requires a non-null
                // mapped article. As a result, details with no mapping, or with a null mapping,
                // are left untouched.
                return "UPDATE SaleDetail SET ArticleId = " +
                       "(SELECT OrphanValid.SmartLoyaltyArticleId FROM [Admin].[OrphanValid] OrphanValid " +
                       "INNER JOIN BranchOffice ON (BranchOffice.FranchiseGroupId = OrphanValid.FranchiseGroupId) " +
                       "INNER JOIN Sale ON (Sale.BranchOfficeId = BranchOffice.Id) " +
                       "WHERE (Sale.Id = SaleDetail.SaleId) AND (OrphanValid.FranchiseArticleId = CAST(SaleDetail.PosArticleRef AS INT))) " +
                       "WHERE (SaleDetail.ArticleId IS NULL) AND (SaleDetail.PosArticleRef IS NOT NULL) " +
                       "AND EXISTS (SELECT 1 FROM [Admin].[OrphanValid] OrphanValid " +
                       "INNER JOIN BranchOffice ON (BranchOffice.FranchiseGroupId = OrphanValid.FranchiseGroupId) " +
                       "INNER JOIN Sale ON (Sale.BranchOfficeId = BranchOffice.Id) " +
                       "WHERE (Sale.Id = SaleDetail.SaleId) AND (OrphanValid.FranchiseArticleId = CAST(SaleDetail.PosArticleRef AS INT)) " +
                       "AND (OrphanValid.SmartLoyaltyArticleId IS NOT NULL)); " +
                       "SELECT 1 AS Updated;";
            }
        }

    }

}
