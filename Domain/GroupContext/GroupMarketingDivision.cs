using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.GroupContext
{
    /// <summary>
    /// Represents a division of the marketing.
    /// </summary>
    public class GroupMarketingDivision : EntityAutoInc
    {
        /// <summary>
        /// Collections start empty so a new division can have promotions, exchange options and
        /// branch offices added before anything is loaded, without null checks. Name is required
        /// and limited to 100 characters by the validation attributes; Description has no limit
        /// here.
        /// </summary>
        public GroupMarketingDivision()
        {
            this.Promotions = new HashSet<Promotion>();
            this.ExchangeOptions = new HashSet<ExchangeOption>();
            this.BranchOffices = new HashSet<BranchOffice>();
        }

        /// <summary>
        /// Gets or sets the promotions.
        /// </summary>
        public virtual ICollection<Promotion> Promotions { get; set; }
        
        /// <summary>
        /// Gets or sets the exchange options.
        /// </summary>
        public virtual ICollection<ExchangeOption> ExchangeOptions { get; set; }
        
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        [StringLength(100, ErrorMessage = "El [Nombre] no puede ser mas extenso de 100 caracteres.")]
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the branch offices.
        /// </summary>
        public virtual ICollection<BranchOffice> BranchOffices { get; set; }
    }
}
