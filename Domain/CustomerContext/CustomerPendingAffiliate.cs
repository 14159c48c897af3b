/*
 * Defines a Guid-keyed pending customer affiliation with personal data, a postal address, an
 * identifier code and series, a password string and free-form attributes, plus an optional link to
 * a Customer. Required attributes with Spanish messages cover the names, gender, birth date,
 * identifier code, series and password. The code, the series and the email are capped at 50, 100
 * and 200 characters.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Seed.Validator.DataAnnotations;
    using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class CustomerPendingAffiliate : EntityGuid
    {
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string FirstName
        {
            get;
            set;
        }
        [Required(ErrorMessage = "El [Apellido] es requerido.")]
        public string LastName
        {
            get;
            set;
        }
        [Required(ErrorMessage = "El [Género] es requerido.")]
        public string GenderCode
        {
            get;
            set;
        }
        [Required(ErrorMessage = "La [Fecha de Nacimiento] es requerida.")]
        public System.DateTime BirthDate
        {
            get;
            set;
        }
        [EmailValid(ErrorMessage = "El valor de [Email] no es un formato de Email válido.")]
        [StringLength(200, ErrorMessage = "El [Email] no puede ser mas extenso de 200 caracteres.")]
        public string EMail
        {
            get;
            set;
        }
        [StringLength(50, ErrorMessage = "El [Código de Identificador Personal] no puede ser mas extenso de 50 caracteres.")]
        [Required(ErrorMessage = "El [Código de Identificador Personal] es requerido.")]
        public string UidCode
        {
            get;
            set;
        }
        [StringLength(100, ErrorMessage = "El [Identificador Personal] no puede ser mas extenso de 100 caracteres.")]
        [Required(ErrorMessage = "El [Identificador Personal] es requerido.")]
        public string UidSerie
        {
            get;
            set;
        }
        public System.DateTimeOffset ActivatedDate
        {
            get;
            set;
        }
        public string AddressStreet
        {
            get;
            set;
        }
        public string AddressStreetNumber
        {
            get;
            set;
        }
        public string AddressApartment
        {
            get;
            set;
        }
        public string AddressZipCode
        {
            get;
            set;
        }
        /// <summary>
        /// Non-nullable key for AddressLocation, while the other address parts are optional strings
        /// with no declared limits.
        /// </summary>
        public int AddressLocationId
        {
            get;
            set;
        }
        public string AddressFloor
        {
            get;
            set;
        }        
        public string AddressNeighborhood
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null until the affiliation is linked to a customer; the adapter maps Customer only
        /// when this has a value.
        /// </summary>
        public System.Guid? CustomerId
        {
            get;
            set;
        }

        public virtual Customer Customer
        {
            get;
            set;
        }

        public virtual Location AddressLocation
        {
            get;
            set;
        }
        /// <summary>
        /// Only stored here, and the adapter passes it on unchanged.
        /// </summary>
        [Required(ErrorMessage = "El [Password] es requerido.")]
        public string CryptoPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Column(TypeName = "xml") gives the mapped column the database's xml type; the class
        /// itself neither parses nor checks the string.
        /// </summary>
        [Column(TypeName = "xml")]
        public string Attributes
        {
            get;
            set;
        }
    }

}
