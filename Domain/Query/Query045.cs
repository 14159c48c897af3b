namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    internal class Query045
    {//Busca la cantidad de compras no anuladas de un cliente: {0} cliente.

        public static string Sql
        {
            get
            {
                // COUNT always returns one row, 0 when the customer has no valid sales.
                return "SELECT COUNT(Sale.Id) AS SalesQuantity FROM Sale " +
                       "WHERE (Sale.CustomerId = {0}) AND (Sale.InvalidatedPointsLogId IS NULL)";
            }
        }

    }

}
