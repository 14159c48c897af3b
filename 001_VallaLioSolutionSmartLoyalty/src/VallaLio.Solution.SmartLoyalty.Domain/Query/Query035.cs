namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// The active promotions that a point of sale must know from a given day and minute on, with their
    /// composition: one row (Result032) per promotion detail (a promotion without groups or details gives
    /// one row with those columns null).
    /// {0} day and {1} minute of the day since which the promotion must still be valid;
    /// {2} starting date, {3} expiring date, {4} starting minute, {5} expiring minute: the window, as text,
    /// that the promotion's validity must overlap (each one null or empty for no bound).
    /// </summary>
    internal class Query035
    {

        public static string Sql
        {
            get
            {
                return "SELECT Promotion.Id AS PromotionId, Promotion.Name AS Name, Promotion.Description AS Description, " +
                       "Promotion.Points AS Points, Promotion.Price AS Price, Promotion.Quantity AS Quantity, " +
                       "Promotion.ValidSinceDate AS ValidSinceDate, Promotion.ValidToDate AS ValidToDate, " +
                       "Promotion.ValidSinceMinute AS ValidSinceMinute, Promotion.ValidToMinute AS ValidToMinute, " +
                       "Promotion.Sunday AS Sunday, Promotion.Monday AS Monday, Promotion.Tuesday AS Tuesday, Promotion.Wednesday AS Wednesday, " +
                       "Promotion.Thursday AS Thursday, Promotion.Friday AS Friday, Promotion.Saturday AS Saturday, Promotion.Holiday AS Holiday, " +
                       "Promotion.OnlyLoyal AS OnlyLoyal, Promotion.MandatoryForAll AS MandatoryForAll, " +
                       "Promotion.CustomerSpecial AS CustomerSpecial, Promotion.EnabledForCustomer AS EnabledForCustomer, " +
                       "PromotionGroup.Id AS PromotionGroupId, PromotionGroup.Amount AS GroupAmount, PromotionGroup.UnitPrice AS GroupUnitPrice, " +
                       "PromotionDetail.Id AS PromotionDetailId, PromotionDetail.ArticleId AS ArticleId " +
                       "FROM Promotion " +
                       "LEFT JOIN PromotionGroup ON (PromotionGroup.PromotionId = Promotion.Id) " +
                       "LEFT JOIN PromotionDetail ON (PromotionDetail.PromotionGroupId = PromotionGroup.Id) " +
                       "WHERE (Promotion.ActivatedDate IS NOT NULL) AND (Promotion.DeactivatedDate IS NULL) " +
                       "AND ((Promotion.ValidToDate > {0}) OR ((Promotion.ValidToDate = {0}) AND (Promotion.ValidToMinute >= {1}))) " +
                       "AND ((NULLIF({2}, '') IS NULL) OR (Promotion.ValidToDate >= {2})) " +
                       "AND ((NULLIF({3}, '') IS NULL) OR (Promotion.ValidSinceDate <= {3})) " +
                       "AND ((NULLIF({4}, '') IS NULL) OR (Promotion.ValidToMinute >= {4})) " +
                       "AND ((NULLIF({5}, '') IS NULL) OR (Promotion.ValidSinceMinute <= {5})) " +
                       "ORDER BY Promotion.Id, PromotionGroup.Id, PromotionDetail.Id";
            }
        }

    }

}
