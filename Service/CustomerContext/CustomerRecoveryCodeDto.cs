/*
 * Holds one recovery code for a customer, with a user code and name and the dates it was
 * generated, applied and deactivated; it has no logic.
 */
using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A code to recover a customer's account
    /// </summary>
    public class CustomerRecoveryCodeDto
    {
        public int Id { get; set; }
        public Guid CustomerId { get; set; }
        public DateTimeOffset? AppliedDate { get; set; }
        /// <summary>
        /// Nullable, so a code need not be tied to a branch office.
        /// </summary>
        public Guid? BranchOfficeId { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public DateTimeOffset GeneratedDate { get; set; }
        public string RecoveryCode { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
    }
}
