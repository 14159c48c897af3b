using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.CardContext;
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext 
{
    /// <summary>
    /// Represents a Customer-card entity type in the system
    /// </summary>
    public class CustomerCard : EntityAutoInc
    {

        public Guid CustomerId { get; set; }
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Card has no key property declared here, unlike Customer, which pairs CustomerId.
        /// </summary>
        public virtual Card Card { get; set; }
	}
}
