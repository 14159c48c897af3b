namespace VallaLio.Solution.SmartLoyalty.Domain.Query
{
    /// <summary>
    /// The number of sales of a customer that are not invalidated: always one row (Result045).
    /// {0} customer id.
    /// </summary>
    internal class Query045
    {

        public static string Sql
        {
            get
            {
                return "SELECT COUNT(Sale.Id) AS SalesQuantity FROM Sale " +
                       "WHERE (Sale.CustomerId = {0}) AND (Sale.InvalidatedPointsLogId IS NULL)";
            }
        }

    }

}
