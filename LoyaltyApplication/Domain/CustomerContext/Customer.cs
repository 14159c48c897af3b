using System;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.Core.Shared;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.PersonContext;
using VallaLio.Solution.LoyaltyApplication.Domain.StaffContext;
using System.Collections.Generic;
using VallaLio.Solution.LoyaltyApplication.Domain.SaleContext;
using VallaLio.Solution.LoyaltyApplication.Domain.PromotionContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext
{
    /// <summary>
    /// Represents a client entity type in the system
    /// </summary>
    public class Customer : EntityGuid
    {
        /// <summary>
        /// Data de registo pelo staff.
        /// </summary>
        public DateTime FormDate { get; set; }

        #region Relational Properties

        public virtual Person Person { get; set; }
        /// <summary>
        /// CreatedDate keeps an offset, whereas FormDate above is a plain DateTime.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; }

        /// <summary>
        /// Only a key; no navigation property to a user is declared.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Non-nullable key for Enrolled, so a value is always stored.
        /// </summary>
        public Guid EnrolledId { get; set; }
        public virtual Staff Enrolled { get; set; }

        public virtual ICollection<Exchange> Exchanges { get; set; }
        public virtual ICollection<CustomerCard> Cards { get; set; }
        public virtual ICollection<PromotionApplyCustomer> Promotions { get; set; }                
        public virtual ICollection<CustomerPointsLog> PointsLog { get; set; }

        public Guid RegisterById { get; set; }
        public virtual BranchOffice RegisterBy { get; set; }
        /// <summary>
        /// Nullable and paired with DeativateNote; null means no deactivation date was recorded.
        /// </summary>
        public DateTimeOffset? DeativatedDate { get; set; }
        public string DeativateNote { get; set; }

        public virtual ICollection<Sale> Sales { get; set; }
        /// <summary>
        /// A nullable timestamp, not a form object; null when unset.
        /// </summary>
        public DateTimeOffset? ArchivedForm { get; set; }
        /// <summary>
        /// Indica se a informação foi inserida com alguns campos em falta por opção do utilizador ao registar as informações.
        /// </summary>
        public bool NonMandatoryData { get; set; }        
        #endregion
    }
}
