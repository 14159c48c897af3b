/*
 * Entity storing a recovery code generated for a customer by a user identified by code and name,
 * optionally at a branch office. The applied and deactivated timestamps are nullable.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using VallaLio.Seed.NLayer.Domain;

    public class CustomerRecoveryCode : EntityAutoInc
    {

        [Required()]
        public Guid CustomerId { get; set; }
        public Nullable<Guid> BranchOfficeId { get; set; }
        [Required()]
        public String RecoveryCode { get; set; }
        [Required()]
        public String UserCode { get; set; }
        [Required()]
        public String UserName { get; set; }
        [Required()]
        public DateTimeOffset GeneratedDate { get; set; }
        public DateTimeOffset? AppliedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
    }
}
