using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.OrganizationContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.PhoneContext
{
    public abstract class PhoneBase : EntityAutoInc
    {
        [Required(ErrorMessage = "El [Código de País] es requerido.")]
        public string CountryCode { get; set; }
        [Required(ErrorMessage = "El [Código de Area] es requerido.")]
        public string AreaCode { get; set; }
        [Required(ErrorMessage = "El [Número telefónico] es requerido.")]
        public string Number { get; set; }
        public bool? Mobile { get; set; }
        public string Name { get; set; }
        public virtual Telco Telco { get; set; }
        public int? TelcoId { get; set; }
    }
}
