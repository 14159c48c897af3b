/*
 * Describes a franchise: a required name and two required, length-capped identifier strings
 * checked through data annotations, plus phone numbers, branch offices, an optional address, a
 * creation timestamp and a user Guid.
 */
using System.Collections.Generic;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext ;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class Franchise:EntityGuid
    {

        /// <summary>
        /// Required fails on null, empty or whitespace-only text and reports the Spanish message
        /// given here.
        /// </summary>
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string Name { get; set; }

        [Required(ErrorMessage = "El [Identificador] es requerido.")]
        [StringLength(100, ErrorMessage = "El [Identificador] no puede ser mas extenso de 100 caracteres.")]
        public string UidSerie { get; set; }

        [StringLength(50, ErrorMessage = "El [Código de Identificador] no puede ser mas extenso de 50 caracteres.")]
        [Required(ErrorMessage = "El [Código de Identificador] es requerido.")]
        public string UidCode { get; set; }

        public virtual ICollection<FranchisePhone> Phones { get; set; }

        public virtual ICollection<BranchOffice> BranchOffices { get; set; }

        /// <summary>
        /// Nullable and not marked Required, so a franchise without an address still validates.
        /// </summary>
        public int? AddressId { get; set; }

        public virtual Address Address { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public Guid UserId { get; set; }

    }
}
