/*
 * Describes a marketing division with an auto-incremented key that groups promotions, exchange
 * options and branch offices. Validation requires a name of at most 100 characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using VallaLio.Seed.NLayer.Domain;

using VallaLio.Solution.LoyaltyApplication.Domain.AttributeValueContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeOptionContext;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.PromotionContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.GroupContext
{
    public class GroupMarketingDivision : EntityAutoInc
    {
        /// <summary>
        /// Promotions and ExchangeOptions start as empty sets so items can be added right away, but
        /// BranchOffices is not initialized and stays null until assigned.
        /// </summary>
        public GroupMarketingDivision()
        {
            Promotions = new HashSet<Promotion>();
            ExchangeOptions = new HashSet<ExchangeOption>();
        }
        public virtual ICollection<Promotion> Promotions{ get; set; }
        public virtual ICollection<ExchangeOption> ExchangeOptions { get; set; }

        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        [StringLength(100, ErrorMessage = "El [Nombre] no puede ser mas extenso de 100 caracteres.")]
        public string Name { get; set; }
        public string Description { get; set; }
        public virtual ICollection<BranchOffice> BranchOffices { get; set; }

    }
}
