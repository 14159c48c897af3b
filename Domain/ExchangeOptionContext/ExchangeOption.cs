/*
 * Represents an exchange option with its name, description, validity dates, activation state,
 * points, quantity and price, plus navigation collections linking it to groups, marketing
 * divisions and franchises. Required attributes on name and description supply the messages for
 * data-annotation validation.
 */
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext
{
    /// <summary>
    /// Entity class mapped to "ExchangeOption" entity in the database
    /// </summary>
    public class ExchangeOption : EntityAutoInc
    {
        public ExchangeOption()
        {
            // Only MarketingDivisions starts out empty, so Groups and ApplyFranchises remain null
            // until assigned and must be created or loaded before adding items.
            MarketingDivisions = new HashSet<GroupMarketingDivision>();
        }

        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public String Name { get; set; }
        [Required(ErrorMessage = "La [Descripción] es requerido.")]
        public String Description { get; set; }
        public DateTime ValidSinceDate { get; set; }
        public DateTime ValidToDate { get; set; }
        public Nullable<DateTimeOffset> ActivatedDate { get; set; }
        public Nullable<DateTimeOffset> DeactivatedDate { get; set; }
        public String DeactivateNote { get; set; }
        public Int32 Points { get; set; }
        /// <summary>
        /// Null Quantity stays distinct from zero.
        /// </summary>
        public Nullable<Int32> Quantity { get; set; }
        public Decimal Price { get; set; }
        public String ReferredCode { get; set; }

        public virtual ICollection<ExchangeOptionGroup> Groups { get; set; }
        public virtual ICollection<GroupMarketingDivision> MarketingDivisions { get; set; }
        public virtual ICollection<ExchangeOptionApplyFranchise> ApplyFranchises { get; set; }
    }
}
