using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using System;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.CardContext
{
    /// <summary>
    /// A loyalty card issued by one branch office. CardService treats it as active while
    /// DeactivatedDate is null and today lies between ValidSince and ValidTo.
    /// </summary>
    public class Card : EntityAutoInc
    {
        #region Properties

        [Required(ErrorMessage = "El [Nombre Propietario] es requerido.")]        
        public string Holder { get; set; }  // Nombre propietario

        [Required(ErrorMessage = "El [Número de Tarjeta] es requerido.")]
        [StringLength(100, ErrorMessage = "El [Código] no puede ser mas extenso de 100 caracteres.")]
        public string Number { get; set; }

        public string VerifyCode { get; set; } // Cadena de verificación de veracidad de la tarjeta

        public DateTime ValidSince { get; set; } // Fecha de expedición

        /// <summary>
        /// Null means no end date; the active-card check lets it pass.
        /// </summary>
        public DateTime? ValidTo { get; set; } // Fecha de caducidad

        public DateTimeOffset ActivatedDate { get; set; }  // Fecha de activación

        public DateTimeOffset? DeactivatedDate { get; set; }  // Fecha de desactivación

        /// <summary>
        /// CardInfoDto reduces this to whether it is set, not the date itself.
        /// </summary>
        public DateTimeOffset? ExchangeActivated { get; set; }  // Fecha de activación definitiva de puntos

        public string DeactivateNote { get; set; }  // Para dejar una nota si se da de baja la tarjeta

        #endregion

        #region Relationship
        // Relación 1 : 1

        public virtual CustomerCard CustomerCard { get; set; }

        public virtual CardPendingAffiliate CardPendingAffiliate { get; set; }

        // Relación N : 1

        public Guid BranchOfficeId { get; set; }

        public virtual BranchOffice BranchOffice { get; set; }
        #endregion

        public Card()
        {
        }
    }
}
