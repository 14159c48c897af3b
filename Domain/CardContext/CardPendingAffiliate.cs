/*
 * Defines a pending affiliation record for a card, holding the customer's personal identifier code
 * and series, an identity token with its date, a name, an email, an optional link to a customer
 * card and the sales still pending affiliation. The validation attributes carry Spanish messages.
 * They require the identifier code, the series and the token, and they limit the code to 50
 * characters, the series to 100 and the email to 200.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CardContext
{
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Seed.Validator.DataAnnotations;
    using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
    using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
    using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class CardPendingAffiliate : Entity<int>
    {
        /// <summary>
        /// ForeignKey("Id") makes the entity's own Id the key for this navigation, so the record
        /// shares its key with its card.
        /// </summary>
        [ForeignKey("Id")]
        public virtual Card Card
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so a pending record can exist before any customer card is linked to it.
        /// </summary>
        public int? CustomerCardId
        {
            get;
            set;
        }
        public virtual CustomerCard CustomerCard
        {
            get;
            set;
        }
        [Required(ErrorMessage = "El [Código de Identificador Personal] es requerido.")]
        [StringLength(50, ErrorMessage = "El [Código de Identificador Personal] no puede ser mas extenso de 50 caracteres.")]
        public string CustomerUidCode
        {
            get;
            set;
        }
        [Required(ErrorMessage = "El [Identificador Personal] es requerido.")]
        [StringLength(100, ErrorMessage = "El [Identificador Personal] no puede ser mas extenso de 100 caracteres.")]
        public string CustomerUidSerie
        {
            get;
            set;
        }
        public virtual ICollection<SalePendingAffiliate> SalePendingAffiliate
        {
            get;
            set;
        }
        /// <summary>
        /// Required checks only that a value is present; unlike the identifier fields, no length
        /// limit is declared.
        /// </summary>
        [Required(ErrorMessage = "El [Código de Identidad] es requerido.")]
        public string CryptoTokenIdentity
        {
            get;
            set;
        }
        public System.DateTimeOffset TokenDate
        {
            get;
            set;
        }
        public string FirstName
        {
            get;
            set;
        }
        public string LastName
        {
            get;
            set;
        }
        /// <summary>
        /// No Required attribute is set here; only the format check and the 200-character cap
        /// apply.
        /// </summary>
        [EmailValid(ErrorMessage = "El valor de [Email] no es un formato de Email válido.")]
        [StringLength(200, ErrorMessage = "El [Email] no puede ser mas extenso de 200 caracteres.")]
        public string Email
        {
            get;
            set;
        }
    }

}
