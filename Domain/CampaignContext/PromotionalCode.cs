/*
 * Entity pairing a Code string with the Campaign it belongs to. Validation rejects a null, empty
 * or whitespace-only Code with the Spanish message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    public class PromotionalCode : EntityAutoInc
    {
        public Int32 CampaignId { get; set; }
        public virtual Campaign Campaign { get; set; }
        [Required(ErrorMessage = "El [Código] es requerido.")]
        public String Code { get; set; }
    }
}
