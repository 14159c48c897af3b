using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Customer application service that the caller hands in to give points to customers
    /// </summary>
    public interface ICustomerApplicationService
    {
        /// <summary>
        /// Points is nullable, and the result is only a bool with no reason given on false.
        /// </summary>
        bool AddGiftPointsToCustomer(Guid customerId, string eventTypeCode, int? points, DateTimeOffset logDate, string note);
    }
}
