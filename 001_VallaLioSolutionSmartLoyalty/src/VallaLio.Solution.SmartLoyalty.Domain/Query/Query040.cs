namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// Sets the article of the orphan sale details that Admin.OrphanValid matches to an article, then returns
    /// one row with one column: 1 (true) once updated. No parameters.
    /// </summary>
    internal class Query040
    {

        public static string Sql
        {
            get
            {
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
