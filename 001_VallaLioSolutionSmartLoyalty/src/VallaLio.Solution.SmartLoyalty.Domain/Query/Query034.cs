namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// The promotions a customer has already redeemed: one row (Result034) per promotion applied in a sale
    /// of the customer that is not invalidated, whether the customer bought as a registered customer or as a
    /// card holder pending affiliation.
    /// {0} sales since (inclusive), {1} sales to (exclusive), {2} uid code, {3} uid serie,
    /// {4} the promotion ids to look at, each written as &lt;i&gt;id&lt;/i&gt;.
    /// </summary>
    internal class Query034
    {

        public static string Sql
        {
            get
            {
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
