/*
 * Holds the SQL batch that assigns a free secondary gift to the customer of a sale and returns the
 * gift's id.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query048
    {//Asigna un regalo secundario al cliente de una venta y lo devuelve: {0} localidad, {1} venta, {2} cliente.

        public static string Sql
        {
            get
            {
                // The gift chosen is the lowest-id gift at location {0} with neither customer nor
                // sale, from an activated campaign whose optional validity bounds contain the sale
                // date. Nothing is assigned when any gift already belongs to customer {2} or to
                // sale {1}, so this query never gives either a second gift. The final SELECT
                // returns the gift tied to this sale and customer, including one assigned earlier,
                // or null.
                return "UPDATE SecondaryGift SET SaleId = {1}, CustomerId = {2}, " +
                       "AssignedDate = (SELECT Sale.SaleDate FROM Sale WHERE (Sale.Id = {1})) " +
                       "WHERE SecondaryGift.Id = " +
                       "(SELECT MIN(FreeGift.Id) FROM SecondaryGift FreeGift " +
                       "INNER JOIN Campaign ON (Campaign.Id = FreeGift.CampaignId) " +
                       "INNER JOIN Sale ON (Sale.Id = {1}) " +
                       "WHERE (FreeGift.LocationId = {0}) AND (FreeGift.CustomerId IS NULL) AND (FreeGift.SaleId IS NULL) " +
                       "AND (Campaign.ActivatedDate IS NOT NULL) " +
                       "AND ((Campaign.ValidSince IS NULL) OR (Campaign.ValidSince <= Sale.SaleDate)) " +
                       "AND ((Campaign.ValidTo IS NULL) OR (Campaign.ValidTo >= Sale.SaleDate))) " +
                       "AND NOT EXISTS (SELECT 1 FROM SecondaryGift TakenGift WHERE (TakenGift.CustomerId = {2}) OR (TakenGift.SaleId = {1})); " +
                       "SELECT (SELECT MIN(SecondaryGift.Id) FROM SecondaryGift " +
                       "WHERE (SecondaryGift.SaleId = {1}) AND (SecondaryGift.CustomerId = {2})) AS GiftId;";
            }
        }

    }

}
