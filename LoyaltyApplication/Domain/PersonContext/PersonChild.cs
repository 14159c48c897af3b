/*
 * Describes a child of a person, with a required name, gender code and birth date, linked to the
 * parent person through ParentId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.LoyaltyApplication.Domain.PersonContext
{
    /// <summary>
    /// Represents a person child entity type in the system
    /// </summary>
    public class PersonChild : EntityAutoInc
    {
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string Name { get; set; }

        [Required(ErrorMessage = "El [Género] es requerido.")]
        public string GenderCode { get; set; }

        [Required(ErrorMessage = "La [Fecha de Nacimiento] es requerida.")]
        public DateTime BirthDate { get; set; }

        #region Relational Properties

        /// <summary>
        /// Foreign key of the parent Person. Unlike the other navigation properties in these files,
        /// Parent is not virtual.
        /// </summary>
        public Guid ParentId { get; set; }
        public Person Parent { get; set; }

        #endregion
    }
}
