/*
 * Entity recording an account recovery request: a UidCode/UidSerie pair, code area, phone, email
 * and creation time, plus optional management and deactivation timestamps with notes. Its
 * [Required] strings fail validation when null, empty or whitespace-only. RecoveryCodeId is a bare
 * nullable id with no navigation property.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using VallaLio.Seed.NLayer.Domain;

    public class CustomerAccountRecovery : EntityAutoInc
    {
        [Required()]
        public String UidCode { get; set; }
        [Required()]
        public String UidSerie { get; set; }
        [Required()]
        public DateTimeOffset CreatedDate { get; set; }
        [Required()]
        public String CodeArea { get; set; }
        [Required()]
        public String Phone { get; set; }
        [Required()]
        public String Email { get; set; }
        public String Notes { get; set; }
        public DateTimeOffset? Managed { get; set; }
        public Int32? RecoveryCodeId { get; set; }
        public DateTimeOffset? Deactivated { get; set; }
        public String DeactivatedNote { get; set; }
        public DateTimeOffset? ManagedSince { get; set; }
    }
}
