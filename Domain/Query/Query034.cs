/*
 * Supplies the SQL text of a query whose placeholders {0} to {4} the caller fills in. It returns
 * one PromotionId row for each redemption of a listed promotion in a customer's sales dated from
 * {0} inclusive to {1} exclusive.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query034
    {//Busca las promociones canjeadas por un cliente: {0} desde, {1} hasta, {2} y {3} documento, {4} ids como <i>id</i>.

        public static string Sql
        {
            get
            {
                // Sales with invalidated points, or whose pending-affiliate record is invalidated,
                // are skipped. A sale matches through its customer's person when CustomerId is
                // set, and otherwise through the pending affiliate card's uid. {4} holds ids
                // wrapped in <i> and </i> tags, so a promotion with id 3 matches
                // "<i>3</i><i>7</i>" but not "<i>33</i>".
                return "SELECT SalePromotion.PromotionId AS PromotionId " +
                       "FROM Sale " +
                       "INNER JOIN SalePromotion ON (SalePromotion.SaleId = Sale.Id) " +
                       "LEFT JOIN Person ON (Person.Id = Sale.CustomerId) " +
                       "LEFT JOIN SalePendingAffiliate ON (SalePendingAffiliate.Id = Sale.Id) " +
                       "LEFT JOIN CardPendingAffiliate ON (CardPendingAffiliate.Id = SalePendingAffiliate.CardPendingAffiliateId) " +
                       "WHERE (Sale.SaleDate >= {0}) AND (Sale.SaleDate < {1}) " +
                       "AND (Sale.InvalidatedPointsLogId IS NULL) AND (SalePendingAffiliate.InvalidatedDate IS NULL) " +
                       "AND (((Sale.CustomerId IS NOT NULL) AND (Person.UidCode = {2}) AND (Person.UidSerie = {3})) " +
                       "OR ((Sale.CustomerId IS NULL) AND (CardPendingAffiliate.CustomerUidCode = {2}) AND (CardPendingAffiliate.CustomerUidSerie = {3}))) " +
                       "AND ({4} LIKE CONCAT('%<i>', SalePromotion.PromotionId, '</i>%'))";
            }
        }

    }

}
