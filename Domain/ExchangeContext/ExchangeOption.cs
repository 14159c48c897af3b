/*
 * Abstract base for redeemable options. Name and Description are required under DataAnnotations
 * validation, and the product link is optional.
 */
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext
{
    public abstract class ExchangeOption : EntityAutoInc
    {
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string Name { get; set; }
        [Required(ErrorMessage = "La [Descripción] es requerido.")]
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so an option need not point to any product.
        /// </summary>
        public int? ProductId { get; set; }
        public virtual Product Product { get; set; }
    }
}
