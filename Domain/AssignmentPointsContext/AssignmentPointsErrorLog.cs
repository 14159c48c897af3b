/*
 * Holds an identity document, a concept and a points amount, tied through AssignmentPointsLogId
 * and its navigation property to one AssignmentPointsLog entry.
 */
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.AssignmentPointsContext
{
    public class AssignmentPointsErrorLog: Entity<int>
    {
        #region Propiedades

        [Required(ErrorMessage = "El [Tipo DNI] es requerido.")]
        public string UidCode { get; set; }

        [Required(ErrorMessage = "El [Nro DNI] es requerido.")]
        public string UidSerie { get; set; }

        [Required(ErrorMessage = "El [Concepto] es requerido.")]
        public string Concept { get; set; }
        /// <summary>
        /// Points has no Required attribute; as a non-nullable int it is 0 when not set.
        /// </summary>
        public int Points { get; set; }

        /// <summary>
        /// Foreign key value behind the AssignmentPointsLog navigation property below.
        /// </summary>
        public int AssignmentPointsLogId { get; set; }

        /// <summary>
        /// Referencia a la entidad relacionada
        /// </summary>
        public virtual AssignmentPointsLog AssignmentPointsLog { get; set; }
        #endregion
    }
}
