/*
 * Holds the SQL that links customer {0}'s unlinked pending affiliate cards to one of that
 * customer's cards.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query047
    {//Vincula las tarjetas pendientes del cliente con su tarjeta: {0} cliente.

        public static string Sql
        {
            get
            {
                // Only rows whose uid pair matches person {0} are updated, and only when that
                // customer has at least one card. COALESCE picks the customer card whose Id equals
                // the pending row's Id, else the lowest id among cards not deactivated, else the
                // lowest id overall. For example, with pending row 12 and cards 4 (deactivated)
                // and 9, the result is 9.
                return "UPDATE CardPendingAffiliate SET CustomerCardId = COALESCE(" +
                       "(SELECT CustomerCard.Id FROM CustomerCard WHERE (CustomerCard.Id = CardPendingAffiliate.Id) AND (CustomerCard.CustomerId = {0})), " +
                       "(SELECT MIN(CustomerCard.Id) FROM CustomerCard INNER JOIN Card ON (Card.Id = CustomerCard.Id) WHERE (CustomerCard.CustomerId = {0}) AND (Card.DeactivatedDate IS NULL)), " +
                       "(SELECT MIN(CustomerCard.Id) FROM CustomerCard WHERE (CustomerCard.CustomerId = {0}))) " +
                       "WHERE (CardPendingAffiliate.CustomerCardId IS NULL) " +
                       "AND EXISTS (SELECT 1 FROM Person WHERE (Person.Id = {0}) " +
                       "AND (Person.UidCode = CardPendingAffiliate.CustomerUidCode) AND (Person.UidSerie = CardPendingAffiliate.CustomerUidSerie)) " +
                       "AND EXISTS (SELECT 1 FROM CustomerCard WHERE (CustomerCard.CustomerId = {0}))";
            }
        }

    }

}
