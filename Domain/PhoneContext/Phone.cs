/*
 * Abstract phone number split into country code, area code and number, each required under
 * DataAnnotations validation, plus an optional mobile flag, name and telco.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.PhoneContext
{
    public abstract class Phone : EntityAutoInc
    {
        /// <summary>
        /// With its defaults, the Required check fails on null, empty or whitespace-only strings,
        /// and the validator then reports the given message.
        /// </summary>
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
