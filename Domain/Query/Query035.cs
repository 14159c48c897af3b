/*
 * Holds the SQL that lists active promotions together with their composition. It returns one row
 * per promotion, group and detail combination, ordered by promotion, group and detail id, so
 * consecutive rows can be folded back into each promotion; Result032 describes the row.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query035
    {//Busca las promociones activas para el punto de venta con su composicion: {0} dia y {1} minuto; {2} a {5} ventana como texto.

        public static string Sql
        {
            get
            {
                // The LEFT JOINs keep promotions that have no groups or details, with nulls in
                // those columns. A promotion qualifies when it has been activated, has not been
                // deactivated, and is still valid at day {0} and minute {1}; for example, one
                // ending on day D at minute 600 passes at minute 600 of day D but not at 601. Each
                // optional window bound, {2} to {5}, is ignored when passed as empty text, because
                // NULLIF turns it into NULL. Otherwise the promotion must end on or after {2} and
                // {4} and start on or before {3} and {5}.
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
