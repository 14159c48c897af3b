/*
 * Defines an auto-incrementing unsubscription entry for a customer, with a request timestamp,
 * nullable processed and canceled timestamps, a deactivation note and identifier code and series
 * strings.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using VallaLio.Seed.NLayer.Domain;
    using System;
    public class CustomerUnsubscription : EntityAutoInc
    {
        public Guid CustomerId
        {
            get;
            set;
        }

        public DateTimeOffset UnsubscriptionDate
        {
            get;
            set;
        }

        /// <summary>
        /// Null until the request is processed; CanceledDate below works the same way.
        /// </summary>
        public DateTimeOffset? ProcessedDate
        {
            get;
            set;
        }

        public DateTimeOffset? CanceledDate
        {
            get;
            set;
        }

        public string DeactivateNote
        {
            get;
            set;
        }

        public virtual Customer Customer
        {
            get;set;
        }

        /// <summary>
        /// Neither this nor UidSerieEncrypted is copied by CustomerAdapter.
        /// </summary>
        public string UidCodeEncrypted
        {
            get;
            set;
        }

        public string UidSerieEncrypted
        {
            get;
            set;
        }
    }
}
