/*
 * Holds the SQL that reads the Admin.OrphanValid entry for franchise group {0} and franchise
 * article {1}. It returns the mapped SmartLoyaltyArticleId, which may be null; an empty result
 * means the pair has no entry.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query041
    {//Busca el articulo asignado a un articulo de franquicia: {0} franquicia, {1} articulo de franquicia.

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
