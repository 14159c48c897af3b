/*
 * Defines a Guid-keyed notification entry for a customer, with a type code, a timestamp with
 * offset and a free-text data payload. CustomerId is a plain Guid with no navigation property.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using VallaLio.Seed.NLayer.Domain;
    using System;

    public class CustomerNotification : EntityGuid   
    {
        public Guid CustomerId {
            get;
            set;
        }
        public string NotificationTypeCode
        {
            get;
            set;
        }

        public DateTimeOffset NotificationDate
        {
            get;
            set;
        }
        public string Data
        {
            get;
            set;
        }
    }
}
