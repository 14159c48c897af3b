/*
 * Models a named place in a hierarchy, where ParentLocationId points up and Locations holds the
 * children, with an optional Poi and attribute values. Validation requires Name and limits Code to
 * 100 characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.LocationContext
{
    public class Location : EntityAutoInc
    {
        [StringLength(100, ErrorMessage = "El [Código] no puede ser mas extenso de 100 caracteres.")]
        public string Code { get; set; }
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocationTypeCode { get; set; }
        public virtual ICollection<Location> Locations { get; set; }
        /// <summary>
        /// Being nullable, this lets a location have no parent and act as a root.
        /// </summary>
        public int? ParentLocationId { get; set; }
        public virtual Location ParentLocation { get; set; }
        public virtual Poi Poi { get; set; }
        public virtual ICollection<LocationAttributeValue> Attributes { get; set; }
    }
}
