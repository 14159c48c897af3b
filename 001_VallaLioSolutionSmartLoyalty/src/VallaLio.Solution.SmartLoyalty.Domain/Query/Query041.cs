namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// The settlement recorded in Admin.OrphanValid for a franchise article, if any: at most one row
    /// (OrphanPatchedDto). {0} franchise group id, {1} franchise article id.
    /// </summary>
    internal class Query041
    {

        public static string Sql
        {
            get
            {
                return "SELECT OrphanValid.FranchiseGroupId AS FranchiseGroupId, " +
                       "OrphanValid.FranchiseArticleId AS FranchiseArticleId, " +
                       "OrphanValid.SmartLoyaltyArticleId AS SmartLoyaltyArticleId " +
                       "FROM [Admin].[OrphanValid] OrphanValid " +
                       "WHERE (OrphanValid.FranchiseGroupId = {0}) AND (OrphanValid.FranchiseArticleId = {1})";
            }
        }

    }

}
