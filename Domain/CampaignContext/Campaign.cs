/*
 * Defines a campaign with a required name, description and creation date, plus an optional
 * activation date and validity dates.
 */
using VallaLio.Seed.NLayer.Domain;
using System;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    public class Campaign : EntityAutoInc
    {
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string Name { get; set; }

        [Required(ErrorMessage = "La [Descripción] es requerida.")]
        public string Description { get; set; }

        [Required(ErrorMessage = "La [Fecha Creación] es requerida.")]
        public DateTimeOffset CreatedDate { get; set; }

        /// <summary>
        /// These three dates are nullable, so a campaign can be stored without an activation date
        /// or either validity bound.
        /// </summary>
        public DateTimeOffset? ActivatedDate { get; set; }
        public DateTimeOffset? ValidSince { get; set; }
        public DateTimeOffset? ValidTo { get; set; }
    }
}
