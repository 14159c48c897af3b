using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using System;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    public class CampaignPromotionalCode : EntityAutoInc
    {
        public virtual PromotionalCode PromotionalCode { get; set; }
        /// <summary>
        /// Non-nullable, so every row must reference a PromotionalCode.
        /// </summary>
        public int PromotionalCodeId { get; set; }

        /// <summary>
        /// Identificador del Cliente; Nulable, porque el cliente digita el número promocional, 
        /// primero registramos el registro en esta entidad y luego relacionamos el cliente.
        /// </summary>
        public virtual Customer Customer { get; set; }
        public Guid? CustomerId { get; set; }

        /// <summary>
        /// Kept on the row itself because CustomerId may still be null when the code is applied.
        /// </summary>
        [Required(ErrorMessage = "El [Tipo DNI] es requerido.")]
        public string UidCode { get; set; }

        [Required(ErrorMessage = "El [Número DNI] es requerido.")]
        public string UidSerie { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the offset of the moment the code was applied.
        /// </summary>
        [Required(ErrorMessage = "La [Fecha Aplicación] es requerida.")]
        public DateTimeOffset ApplyDate { get; set; }
    }
}
