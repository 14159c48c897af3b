/*
 * Carries an account recovery request with the email, phone and area code given, its notes, and
 * the dates it was created, managed and deactivated; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A request to recover a customer's account
    /// </summary>
    public class CustomerAccountRecoveryDto
    {
        public int Id { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset? Deactivated { get; set; }
        public string DeactivatedNote { get; set; }
        public string Email { get; set; }
        public DateTimeOffset? Managed { get; set; }
        public DateTimeOffset? ManagedSince { get; set; }
        public string Notes { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Nullable, so a request need not be linked to a recovery code.
        /// </summary>
        public int? RecoveryCodeId { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public string AreaCode { get; set; }
    }
}
