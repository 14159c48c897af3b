/*
 * Records one notification to a customer, referenced by id: its date, a type code and a free
 * string payload in Data; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A notification sent to a customer
    /// </summary>
    public class CustomerNotificationDto
    {
        public Guid Id { get; set; }
        public Guid CustomerId { get; set; }
        public string Data { get; set; }
        public DateTimeOffset NotificationDate { get; set; }
        public string NotificationTypeCode { get; set; }
    }
}
