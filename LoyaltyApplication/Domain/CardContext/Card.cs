/*
 * Card entity with an auto-incremented key recording holder, number, verify code, validity window,
 * activation and deactivation times, and a link to its CustomerCard. Data annotations make Holder
 * and Number required and cap Number at 100 characters, with Spanish error messages.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CardContext
{
    public class Card : EntityAutoInc
    {
        [Required(ErrorMessage = "El [Nombre Propietario] es requerido.")]
        public string Holder { get; set; }

        [StringLength(100, ErrorMessage = "El [Código] no puede ser mas extenso de 100 caracteres.")]
        [Required(ErrorMessage = "El [Número de Tarjeta] es requerido.")]
        public string Number { get; set; }

        public string VerifyCode { get; set; }

        public DateTime ValidSince { get; set; }

        /// <summary>
        /// Null when no end date was given; CardService.NewCard keeps null instead of truncating
        /// it.
        /// </summary>
        public DateTime? ValidTo { get; set; }

        public DateTimeOffset ActivatedDate { get; set; }

        public DateTimeOffset? DeactivatedDate { get; set; }

        public string DeactivateNote { get; set; }

        public virtual CustomerCard CustomerCard { get; set; }
    }
}
