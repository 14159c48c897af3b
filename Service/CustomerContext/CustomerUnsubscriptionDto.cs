/*
 * Records a customer's unsubscription request with the request date, optional processed and
 * canceled dates, and a note; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A customer's request to unsubscribe
    /// </summary>
    public class CustomerUnsubscriptionDto
    {
        public int Id { get; set; }
        public Guid CustomerId { get; set; }
        public DateTimeOffset UnsubscriptionDate { get; set; }
        public DateTimeOffset? ProcessedDate { get; set; }
        public DateTimeOffset? CanceledDate { get; set; }
        public string DeactivateNote { get; set; }
    }
}
