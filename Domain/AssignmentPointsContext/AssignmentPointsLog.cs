/*
 * Stores a processing record with a required hash, a processed date and time, a user Guid and an
 * integer Success value.
 */
using VallaLio.Seed.NLayer.Domain;
using System;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.AssignmentPointsContext
{
    public class AssignmentPointsLog : Entity<int>
    {
        #region Propiedades

        [Required(ErrorMessage = "El [Hash] es requerido.")]
        public string Hash { get; set; }

        public DateTimeOffset ProcessedDate { get; set; }

        public Guid UserId { get; set; }

        public int Success { get; set; }

        #endregion
    }
}
