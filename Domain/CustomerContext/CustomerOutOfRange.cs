/*
 * Defines a Guid-keyed record of a person tied to a location, with a required first and last name,
 * an optional email checked for format and capped at 200 characters, and an activation timestamp.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Seed.Validator.DataAnnotations;
    using System.ComponentModel.DataAnnotations;
    using System;

    public class CustomerOutOfRange : EntityGuid
    {
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string FirstName
        {
            get; set;
        }
        [Required(ErrorMessage = "El [Apellido] es requerido.")]
        public string LastName
        {
            get; set;
        }
        [EmailValid(ErrorMessage = "El valor de [Email] no es un formato de Email válido.")]
        [StringLength(200, ErrorMessage = "El [Email] no puede ser mas extenso de 200 caracteres.")]
        public string Email
        {
            get; set;
        }

        /// <summary>
        /// Key value for the Location navigation below. It is a non-nullable int, so it always
        /// holds a value, and 0 if never set.
        /// </summary>
        public int LocationId
        {
            get;set;
        }

        /// <summary>
        /// Fecha de activación de la cuenta virtual
        /// </summary>        
        public System.DateTimeOffset ActivatedDate
        {
            get;
            set;
        }

        public virtual Location Location
        {
            get;
            set;
        }
    }
}
